/*
 * Implements IClient with fixed values: a commit identifier, a project Guid and a host Uri, each
 * built anew on every read.
 */
using System;
using obletec.DevOps;

namespace obletec.DocumentRecognition.DevOps
{
    public class Maintenance : IClient
    {
        public string CommitId => "493deddf059c52e6557135a529c863589a4e255c";
        public Guid ProjectId => new Guid("00000000-0000-0000-0000-000000000000");

        public Uri DevOpsHostUrl => new Uri("https://devops.example/");
    }
}
