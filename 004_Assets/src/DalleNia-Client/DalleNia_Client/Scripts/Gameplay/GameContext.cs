/*
 * Bundles the player's configuration, the static game data and the external-state processor, which
 * commands and external states read and change. The parameterless constructor leaves all three
 * null.
 */
using RentaLia.Client.Commands;
using UnityCommon;

namespace RentaLia.Server.Commands.Shared
{
    public class GameContext
    {
        public GameContext() { }
        public GameContext(DalleNia.Shared.PlayerConfig player, DalleNia.StaticData data, ExternalStateProcessor externalState)
        {
            Player = player;
            Data = data;
            ExternalState = externalState;
        }

        public ExternalStateProcessor ExternalState { get; private set; }

        public DalleNia.Shared.PlayerConfig Player { get; protected set; }
        public DalleNia.StaticData Data { get; protected set; }
    }
}
