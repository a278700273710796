/*
 * Creates a private room for floor args[1], optionally named args[2], through a service built from
 * args[0], then fetches it by access code.
 */
#:project ../src/Auth/Auth.csproj
using Meldator.PrivateRooms;

var service = new PrivateRoomServiceFactory().CreatePrivateRoomService(args[0]);
var room = args.Length > 2 ? await service.CreateRoom(int.Parse(args[1]), args[2]) : await service.CreateRoom(int.Parse(args[1]));
await service.GetPrivateRoom(room.accessCode);
