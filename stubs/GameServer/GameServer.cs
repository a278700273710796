// Stand-in for the game's backend: auth tokens, and private rooms kept in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

// Issues a new GUID per token request and keys each posted room by a random six-digit access code.
GameServer.Start(args).WaitForShutdown();

public static class GameServer
{
    public static WebApplication Start(params string[] args)
    {
        var app = WebApplication.Create(args);
        var rooms = new ConcurrentDictionary<string, JsonObject>();
        app.MapPost("/authTokens", () => Guid.NewGuid().ToString("N"));
        app.MapPost("/privateRooms/rooms/secure", (JsonObject room) =>
        {
            var accessCode = Random.Shared.Next(100000, 1000000).ToString();
            room["accessCode"] = accessCode;
            room["photonRoomId"] = Guid.NewGuid().ToString();
            return rooms[accessCode] = room;
        });
        app.MapGet("/privateRooms/rooms/secure/{accessCode}", (string accessCode) => rooms.TryGetValue(accessCode, out var room) ? Results.Ok(room) : Results.NotFound());
        app.Start();
        return app;
    }
}
