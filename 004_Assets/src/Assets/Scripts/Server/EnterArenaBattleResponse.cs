using System.Collections.Generic;
using RentaLia.Server.Commands.Shared;

namespace DalleNia.Server {
    public class EnterArenaBattleResponse : ICommandResponse {
        public List<ArenaOpponentData> opponents;
    }
}
