// Stand-in for the host framework: an image as the bytes and media type it came with.
namespace UC.Common.Graphics
{
    public class RawImage
    {
        public RawImage(byte[] data, string mediaType)
        {
            Data = data;
            MediaType = mediaType;
        }

        public byte[] Data { get; }

        public string MediaType { get; }
    }
}
