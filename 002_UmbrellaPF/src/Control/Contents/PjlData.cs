namespace Umbrella.PF.Control.Contents
{
    /// <summary>
    /// One PJL answer read from a device: the id it was asked for and the reply as bytes, text
    /// and hexadecimal.
    /// </summary>
    public class PjlData
    {
        public PjlData(PjlIdContents.PjlId id)
        {
            this.ContentsId = id;
        }

        public PjlIdContents.PjlId ContentsId { get; }

        public byte[] ResultByteData { get; set; }

        public string ResultData { get; set; }

        public string ResultHexData { get; set; }
    }
}
