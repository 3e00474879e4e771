namespace IxbeLia.Video;

/// <summary>
/// One source for a Media Foundation reader or for ffmpeg: a file on disk, or
/// a range cache read through a byte stream.
/// </summary>
internal sealed class MediaInput
{
    public string Path;

    public RangeCache Cache;

    public string ContentType = "video/mp4";

    public static MediaInput File(string path) => new() { Path = path };

    /// <summary>FFmpeg's input: the cache through the local cache server, or
    /// the file path.</summary>
    internal string FfmpegInput()
        => Cache != null ? CacheServer.Url(Cache, ContentType) : Path;

    internal MediaInterop.IMFSourceReader CreateReader(MediaInterop.IMFAttributes attributes)
    {
        if (Cache == null)
        {
            MediaInterop.Check(
                MediaInterop.MFCreateSourceReaderFromURL(Path, attributes, out var reader),
                "Could not open the video");

            return reader;
        }

        // The cache's view is wrapped as a Media Foundation byte stream, so the reader pulls bytes
        // from the cache instead of a file.
        MediaInterop.Check(MediaInterop.MFCreateMFByteStreamOnStream(Cache.OpenView(), out var stream),
                           "MFCreateMFByteStreamOnStream");

        // A byte stream has no file extension, so this content type is what Media Foundation goes
        // by to choose how to read it.
        if (stream is MediaInterop.IMFAttributes attributes2)
            attributes2.SetString(MediaInterop.ByteStreamContentType, ContentType);

        MediaInterop.Check(
            MediaInterop.MFCreateSourceReaderFromByteStream(stream, attributes, out var sourceReader),
            "Windows could not read this video");

        return sourceReader;
    }
}
