using System;
using System.Collections.Generic;
using IxbeLia.Core;
using IxbeLia.Movement;
using IxbeLia.Networking;
using Terraria;
using Terraria.ID;

namespace IxbeLia.Songs
{
    // Plays one chord's worth of instruments on your own character, once per
    // song tick, and only while connected to a server, so the other players
    // hear it too.
    public static class SongPerformer
    {
        [Core.Setting("SongPerformForAll")] public static bool Enabled = true;
        [Core.Setting("SongPerformForPhones")] public static bool ForPhones;

        static readonly List<(SongInstrument instrument, float value)> _pending = new List<(SongInstrument, float)>();
        const int PhoneHighestKey = 6;
        const double PhonePitchSlope = 0.48;
        static double _nextSwing;

        const int CursorSlot = 58;
        static SongInstrument? _held;         // what the cursor item is sent as
        static bool _framing;

        // Only in a world, as a client with a live connection.
        public static bool Active =>
            Enabled && Main.netMode == 1 && !Main.gameMenu && Netplay.Connection.IsActive;

        public static bool Holding => _held != null;

        // Playback calls Note() once per instrument between these two, which
        // collects the notes that EndFrame then sends.
        public static void BeginFrame()
        {
            _framing = true;
            _pending.Clear();
        }

        public static void Note(SongInstrument instrument, int key)
        {
            if (_framing && Active)
                _pending.Add((instrument, Sent(instrument, key)));
        }

        // The number actually carried on the wire for a note.
        public static float Sent(SongInstrument instrument, int key) =>
            ForPhones ? PhoneValue(instrument, key) : Instruments.Value(instrument, key);

        // For the phone clients: keys above six drop an octave, and the pitch
        // offset is scaled onto their narrower range, clamped to ±1.
        public static float PhoneValue(SongInstrument instrument, int key)
        {
            if (!Instruments.Melodic(instrument)) return Instruments.Value(instrument, key);
            if (key > PhoneHighestKey) key -= 12;
            double p = (Math.Pow(2, key / 12d) - 1) / PhonePitchSlope;
            return (float)Math.Max(-1, Math.Min(1, p));
        }

        public static void EndFrame()
        {
            _framing = false;
            if (_pending.Count == 0 || !Active) return;
            try
            {
                Player me = Main.LocalPlayer;
                _pending.Sort((a, b) => a.instrument.CompareTo(b.instrument));
                bool moved = false;
                foreach (var note in _pending)
                {
                    // Message 5 sends the cursor slot as the instrument being played.
                    if (_held != note.instrument)
                    {
                        RawPackets.SendModifiedData(5, -1, -1, null, Main.myPlayer, CursorSlot, 0f, Instruments.Item(note.instrument));
                        _held = note.instrument;
                    }
                    if (!moved)
                    {
                        // Message 13 is what a client sends every frame it senses
                        // input; "say I'm still here" without moving is its idle shape.
                        TeleportTools.FakeNetMessage13(me.position, CursorSlot);
                        moved = true;
                    }
                    NetMessage.SendData(CursorSlot, -1, -1, null, Main.myPlayer, Math.Max(-1, Math.Min(1, note.value)));
                }

                Swing(me);
            }
            catch (Exception ex) { ClientLog.LogOnce(ex); }
            finally { _pending.Clear(); }
        }

        static void Swing(Player me)
        {
            // One swing a chord is plenty: the timbre only wants a transient, and
            // a strum faster than this would just be noise on the wire.
            double now = Main.GlobalTimeWrappedHourly;
            if (now < _nextSwing && now > _nextSwing - 5) return;
            _nextSwing = now + 0.2;
            if (me.itemAnimation > 0) return;

            float saved = me.itemRotation;
            int animation = me.itemAnimation, animationMax = me.itemAnimationMax;
            try
            {
                me.itemRotation = 0;
                me.itemAnimation = 12;
                me.itemAnimationMax = 12;
                NetMessage.SendData(MessageID.ItemAnimation, -1, -1, null, Main.myPlayer);
            }
            finally
            {
                me.itemRotation = saved;
                me.itemAnimation = animation;
                me.itemAnimationMax = animationMax;
            }
        }

        // Put the cursor's own item back the moment playback stops for any
        // reason — the tune ended, you interrupted it, you disconnected. Your
        // real inventory is never touched, so without this you'd walk around
        // holding a guitar just because you played one.
        public static void Release()
        {
            if (_held == null) return;
            _held = null;
            if (Main.netMode != 1 || Main.gameMenu || !Netplay.Connection.IsActive) return;
            try
            {
                var item = Main.LocalPlayer.inventory[CursorSlot];       // index 58
                NetMessage.SendData(MessageID.SyncEquipment,
                    -1, -1, null, Main.myPlayer, CursorSlot, item?.prefix ?? 0);
                NetMessage.SendData(MessageID.PlayerControls, -1, -1, null, Main.myPlayer);
            }
            catch (Exception ex) { ClientLog.LogOnce(ex); }
        }

        // A different save loads a different world, so the cursor note of the
        // last one must not survive into the next.
        public static void OnLeaveWorld() => _held = null;
    }
}
