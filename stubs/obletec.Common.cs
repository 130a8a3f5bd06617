// Stand-ins for the maker's obletec.DevOps and obletec.WebApi.BaseModel packages, which are not
// served here: the members the project uses, nothing more.
using System;

namespace obletec.DevOps
{
    public interface IClient
    {
        string CommitId { get; }
        Guid ProjectId { get; }
        Uri DevOpsHostUrl { get; }
    }
}

namespace obletec.WebApi.BaseModel.Common.v2
{
    /// <summary>A file's bytes with their MIME type.</summary>
    public class File
    {
        public byte[] Data { get; set; }
        public string Mime { get; set; }
    }
}
