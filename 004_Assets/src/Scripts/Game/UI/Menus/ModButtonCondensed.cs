/*
 * Condenses a whole unit into one button. Init gathers every ability of the unit that has nonzero
 * energy for the team, and throws if there are none. For each ability it uses the player's owned
 * SnapOn when the button is not locked, and otherwise a level-0 SnapOn. A spawn-leader ability
 * goes through the base ability Init, locked unless owned. Other abilities toggle the
 * upgradeSupport badge, and the loop stops at the first one that can level up. Refresh repeats
 * this for the stored unit.
 */
using System;
using System.Linq;
using FixMath.NET;
using DalleNia.State;
using RSG;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityCommon.Singleton;
using DalleNia.Events;
using DalleNia.UI.Popups.States;
using DalleNia.UI.Popups;
using DalleNia.Shared;

namespace DalleNia.UI.Menus
{
    public class ModButtonCondensed : ModButton
    {
        private AbilityStatic[] abilities;
        private UnitStatic unit;

        protected void Awake()
        {
            base.Awake();
        }

        protected void Start()
        {
            base.Start();
        }

        protected void Update()
        {
            base.Update();
        }

        public void Init(UnitStatic unit , int team , int character , bool locked)
        {
            if (unit != null)
            {
                this.unit = unit;
                this.abilities = StaticData.Instance.allAbilities.abilities.Where(x => x.gameData.unitId == (int)unit.unitId && x.gameData.Energy(team) != 0).ToArray();
                if(this.abilities.Length == 0) throw new Exception("Spawn Ability for " + unit.unitId + " does not exist");

                for (int i = 0; i < this.abilities.Length; i++)
                {
                    SnapOn playerSnapOn = null;
                    bool ownsSnapOn = false;
                    // Passing locked=true makes every ability use the level-0 SnapOn and count as
                    // not owned.
                    if (AccountManager.Current.snapOns.ContainsKey((int)this.abilities[i].abilityId) && (!locked))
                    {
                        playerSnapOn = AccountManager.Current.snapOns[(int)this.abilities[i].abilityId];
                        ownsSnapOn = true;
                    }
                    else
					{
						playerSnapOn = new SnapOn((int)this.abilities[i].abilityId, 0);
                    }

                    //if spawn leader in database (only one and its the spawn leader)
                    if(GameAbilityData.SpawnLeader(this.abilities[i].gameData.attackType))
                    {
                        Init(GameAbilityData.Get(playerSnapOn.snapOnID , playerSnapOn.level , playerSnapOn.rarity) , team , character , slot: -1 , locked: !ownsSnapOn);
                    }
                    else
                    {
                        GameAbilityData data = GameAbilityData.Get(playerSnapOn.snapOnID , playerSnapOn.level , playerSnapOn.rarity);
                        int abilityCount = AccountManager.Current.GetTokenAmount(data.ID , true);
                        
                        int numResourceRequired = data.SnapOnTokensRequired();
                        bool levelUp = abilityCount >= numResourceRequired;
                        // The badge is overwritten for each non-leader ability in turn. For
                        // example, A not ready and then B ready gives false, then true, then the
                        // loop breaks.
                        this.upgradeSupport.gameObject.SetActive(levelUp);

                        if(levelUp)
                        {
                            break;
                        }
                    }
                }

            }

			// IsNew becomes true only through Unlock.
			newObj.SetActive(IsNew);
		}

        public override void Refresh()
        {
            this.Init(unit , this.TeamId , this.CharacterId, Locked);
        }
    }
}
