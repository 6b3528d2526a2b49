using System;
using Stubs;
using Xunit;

namespace Integration.Tests
{
    /// <summary>
    /// Starts the stand-ins in-process on the port that App.config points the settings at.
    /// </summary>
    public class StubFixture : IDisposable
    {
        public const int Port = 8095;
        public const string BaseUrl = "http://127.0.0.1:8095";
        public readonly StubServer Server = new StubServer(Port);

        public StubFixture()
        {
            Server.Start();
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("stubs")]
    public class StubCollection : ICollectionFixture<StubFixture>
    {
    }
}
