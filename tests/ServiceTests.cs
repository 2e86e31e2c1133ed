/*
 * Tests the service as Program starts it. A ServiceHost is opened from App.config, and a WCF
 * channel at the host's first endpoint gets the server info, uploads one note and downloads it
 * again over the contract.
 */
namespace SolnoFen.Tests
{
    using System;
    using System.Data;
    using System.Linq;
    using System.ServiceModel;
    using Microsoft.Synchronization.Data;
    using Xunit;

    // The service as the start opens it, called by a WCF client at the address of App.config.
    public class ServiceTests
    {
        [Fact]
        public void AClientGetsServerInfoUploadsANoteAndDownloadsIt()
        {
            Notes.DropDatabase("NoteDB");
            using (ServiceHost host = new ServiceHost(typeof(ServerDataCacheSyncService)))
            {
                host.Open();
                // The channel uses BasicHttpBinding at the address the host opened, so the
                // SyncContext and DataSet values cross the wire serialized.
                ChannelFactory<IServerDataCacheSyncContract> factory = new ChannelFactory<IServerDataCacheSyncContract>(new BasicHttpBinding(), host.Description.Endpoints[0].Address);
                IServerDataCacheSyncContract client = factory.CreateChannel();
                Assert.Equal("NoteInfo", client.GetServerInfo(new SyncSession()).TableNames.Single());

                DateTime created = DateTime.UtcNow.AddHours(-1);
                DataSet upload = new DataSet();
                Notes.Table(upload).Rows.Add(7, "Ann", 30, "555-0100", "1 Main Street", created, created);
                // A null anchor is a first sync; the new note meets no conflict.
                Assert.Empty(client.ApplyChanges(Notes.Metadata(null), upload, new SyncSession()).Conflicts);

                SyncContext download = client.GetChanges(Notes.Metadata(null), new SyncSession());
                DataRow note = download.DataSet.Tables["NoteInfo"].Rows.Cast<DataRow>().Single();
                Assert.Equal(DataRowState.Added, note.RowState);
                Assert.Equal(7, note["NoteID"]);
                Assert.Equal("Ann", note["Author"]);
                // The anchor comes back typed as a DateTime after serialization, so the client can
                // send it as its next LastReceivedAnchor.
                Assert.IsType<DateTime>(download.NewAnchor);
                factory.Close();
            }
        }
    }
}
