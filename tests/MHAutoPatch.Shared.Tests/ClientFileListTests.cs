/*
 * Checks how ClientFileList builds object paths and how its JSON options read and write the file
 * list.
 */
using System.Text.Json;
using MHAutoPatch.Shared;

namespace MHAutoPatch.Shared.Tests;

public class ClientFileListTests
{
    [Fact]
    public void ObjectPathFoldsCase()
    {
        // The hash is upper-cased and filed under a folder named by its first two characters.
        Assert.Equal("objects/AB/ABCDEF.bin", ClientFileList.ObjectPath("abCdef"));
        Assert.Equal(ClientFileList.ObjectPath("ABCDEF"), ClientFileList.ObjectPath("abcdef"));
    }

    [Fact]
    public void FilesJsonReadsAnyCaseAndLeavesOutAFalseKeep()
    {
        // Property names match in any case. A Keep value left out or false is not written back,
        // and a true one is written as "Keep".
        var list = JsonSerializer.Deserialize<ClientFileList>(
            "{\"version\":\"7\",\"FILES\":[{\"path\":\"a.pat\",\"SIZE\":3,\"hash\":\"AA\",\"keep\":true},{\"Path\":\"b.pat\"}]}",
            ClientFileList.JsonOptions)!;

        Assert.Equal("7", list.Version);
        Assert.Equal(["a.pat", "b.pat"], list.Files.Select(f => f.Path));
        Assert.True(list.Files[0].Keep);
        Assert.Equal(3, list.Files[0].Size);
        Assert.DoesNotContain("Keep", JsonSerializer.Serialize(list.Files[1], ClientFileList.JsonOptions));
        Assert.Contains("\"Keep\":true", JsonSerializer.Serialize(list.Files[0], ClientFileList.JsonOptions));
    }
}
