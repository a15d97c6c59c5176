/*
 * Asset that pairs a character's shared game data with its view data.
 */
using FullInspector;

namespace DalleNia
{
    class CharacterStatic : BaseScriptableObject, StaticDataItem<DalleNia.Shared.CharacterData, ViewCharacterData>
    {
        public Shared.CharacterData gameData { get; set; }
        public ViewCharacterData viewData { get; set; }
    }
}
