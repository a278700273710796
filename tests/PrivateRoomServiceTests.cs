/*
 * Checks room creation and lookup against one in-process game server shared by all tests. xUnit
 * builds a new class instance per test, so each test gets its own service and token.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Meldator.PrivateRooms;
using Xunit;

public class PrivateRoomServiceTests
{
    /// <summary>
    /// Port 0 lets the OS pick a free port, and Urls reports the bound address, so runs never clash
    /// on a fixed port.
    /// </summary>
    private static readonly string baseUrl = GameServer.Start("--urls", "http://127.0.0.1:0").Urls.First();
    private readonly IPrivateRoomService service = new PrivateRoomServiceFactory().CreatePrivateRoomService(baseUrl);

    [Fact]
    public async Task CreatesRoomForFloor()
    {
        var room = await service.CreateRoom(3);
        Assert.Equal("3", room.floorId);
        Assert.NotNull(room.accessCode);
    }

    [Fact]
    public async Task CreatesRoomWithCustomId()
    {
        Assert.Equal("lobby", (await service.CreateRoom(7, "lobby")).customId);
    }

    [Fact]
    public async Task FindsRoomByAccessCode()
    {
        var room = await service.CreateRoom(3);
        Assert.Equal(room.photonRoomId, (await service.GetPrivateRoom(room.accessCode)).photonRoomId);
        // The server answers 404 for a code it never issued, and the test expects that to surface
        // as HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => service.GetPrivateRoom("unknown"));
    }
}
