/*
 * Exposes native functions from the GNS_Wrapper library through static wrappers that do nothing,
 * or return 0 or null, until Startup has run. Startup and Shutdown change the shared Started flag
 * under UpdateLock, so each native start or shutdown call runs once per change of state. The other
 * wrappers read Started without taking the lock. Methods taking pointers expect callers to pass
 * memory that stays fixed for the length of the call.
 */
using System;
using System.Runtime.InteropServices;

public static class GNS_API
{
	[DllImport("GNS_Wrapper", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void GNS_Startup();

	[DllImport("GNS_Wrapper", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void GNS_Shutdown();

	[DllImport("GNS_Wrapper", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern uint GNS_Recieve(byte* transportBuffer, ref int resultSize, int maxTransportSize);

	[DllImport("GNS_Wrapper", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern int GNS_ConnectionEvents(uint* eventBuffer, int maxEventSize);

	[DllImport("GNS_Wrapper", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern uint GNS_Listen(int port);

	[DllImport("GNS_Wrapper", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void GNS_CloseListen(uint socket);

	[DllImport("GNS_Wrapper", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern uint GNS_ConnectString(string addr);

	[DllImport("GNS_Wrapper", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void GNS_CloseSocket(uint socket);

	[DllImport("GNS_Wrapper", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void GNS_SocketSend(uint socket, byte* sendBuffer, int sendAmount);

	[DllImport("GNS_Wrapper", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern bool GNS_GetSocketAddress(uint socket, IntPtr addressBuffer, int addressBufferSize);

	/// <summary>
	/// Written only inside UpdateLock by Startup and Shutdown; every other wrapper reads it
	/// unlocked.
	/// </summary>
	public static bool Started = false;

	public static object UpdateLock = new object();

	public static void Startup()
	{
		lock (UpdateLock)
		{
			if (!Started)
			{
				// Setting the flag first means a repeated Startup finds it true and skips the
				// native call.
				Started = true;
				GNS_Startup();
			}
		}
	}

	public static void Shutdown()
	{
		lock (UpdateLock)
		{
			if (Started)
			{
				Started = false;
				GNS_Shutdown();
			}
		}
	}

	public unsafe static uint Recieve(byte* transportBuffer, ref int resultSize, int maxTransportSize)
	{
		if (Started)
		{
			return GNS_Recieve(transportBuffer, ref resultSize, maxTransportSize);
		}
		// Zeroing the size lets callers treat a stopped library as an empty receive.
		resultSize = 0;
		return 0u;
	}

	public unsafe static int ConnectionEvents(uint* eventBuffer, int maxEventSize)
	{
		if (Started)
		{
			return GNS_ConnectionEvents(eventBuffer, maxEventSize);
		}
		return 0;
	}

	public static uint Listen(int port)
	{
		if (Started)
		{
			// A 0 result means nothing was opened, because the library is stopped.
			return GNS_Listen(port);
		}
		return 0u;
	}

	public static void CloseListen(uint socket)
	{
		if (Started)
		{
			GNS_CloseListen(socket);
		}
	}

	public static uint ConnectString(string addr)
	{
		if (Started)
		{
			return GNS_ConnectString(addr);
		}
		return 0u;
	}

	public static void CloseSocket(uint socket)
	{
		if (Started)
		{
			GNS_CloseSocket(socket);
		}
	}

	public unsafe static void SocketSend(uint socket, byte* sendBuffer, int sendAmount)
	{
		if (Started)
		{
			GNS_SocketSend(socket, sendBuffer, sendAmount);
		}
	}

	/// <summary>The remote address of a connection as "ip:port", or null when it is not known.</summary>
	public static string GetSocketAddresss(uint socket)
	{
		if (!Started)
		{
			return null;
		}
		// The same 128-byte size is passed to the native call as the buffer's limit.
		IntPtr buffer = Marshal.AllocHGlobal(128);
		try
		{
			// The buffer is read as a null-terminated ANSI string only when the native call
			// reports success.
			return GNS_GetSocketAddress(socket, buffer, 128) ? Marshal.PtrToStringAnsi(buffer) : null;
		}
		finally
		{
			// Freed in finally, so the buffer is released even if the native call or the string
			// read throws.
			Marshal.FreeHGlobal(buffer);
		}
	}
}
