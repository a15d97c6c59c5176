/*
 * Fills a player avatar's icon, frame and backing from static data, looked up by unit id and
 * border id. Each sprite loads asynchronously through a cache, and the image is assigned when its
 * promise resolves. A border with a material gets its own copy, optionally with a distortion
 * texture. That copy belongs to this component, which destroys it when replaced by a border
 * without a material or when the object is destroyed.
 */
using RSG;
using DalleNia;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus {
	public class PlayerAvatar : MonoBehaviour {
		[SerializeField]
		private Image icon;
		[SerializeField]
		private Image frame;
		[SerializeField]
		private Image backing;

		private Material frameMaterial;

		public void Init(UnitName unitId, int borderId) {
			// catch for broken data
			AbilityStatic avtStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities.abilities.FirstOrDefault(x => x.unitId == unitId && State.GameAbilityData.SpawnLeader(x.gameData.attackType));
			if (avtStatic != null && avtStatic.viewData.sprite != null && avtStatic.viewData.sprite.isNotNull()) {
				DalleNiaCaching.cardTextures.Get(avtStatic.viewData.sprite).Then(spr => { icon.sprite = spr; });
			}

			// An unknown border id leaves the frame, backing and material unchanged.
			ProfileAvatarStatic pas = SingletonScriptableObjectWithPath<StaticData>.Instance.allProfileAvatars.avatars.FirstOrDefault(x => x.gameData.ID == borderId);
			if (pas != null) {
				if (pas.viewData.sprite != null && pas.viewData.sprite.isNotNull()) {
					DalleNiaCaching.cardTextures.Get(pas.viewData.sprite).Then(spr => { frame.sprite = spr; });
				}
				if (pas.viewData.background != null && pas.viewData.background.isNotNull()) {
					DalleNiaCaching.backing.Get(pas.viewData.background).Then(spr => { backing.sprite = spr; });
				}

				if (pas.viewData.material != null && pas.viewData.material.isNotNull()) {
					DalleNiaCaching.materials.Get(pas.viewData.material).Then(mat => {
						if (pas.viewData.distortTexture != null && pas.viewData.distortTexture.isNotNull()) {
							return DalleNiaCaching.textures.Get(pas.viewData.distortTexture).Then(tex => {
								// The cached material is copied so that setting _DistortTex does
								// not change the shared instance. HasProperty skips shaders that
								// lack that slot.
								frameMaterial = new Material(mat);
								if (frameMaterial.HasProperty("_DistortTex")) {
									frameMaterial.SetTexture("_DistortTex", tex);
								}
								frame.material = frameMaterial;
							});
						} else {
							frameMaterial = new Material(mat);
							frame.material = frameMaterial;
						}
						return Promise.Resolved();
					});
				}else if(frameMaterial != null) {
					Destroy(frameMaterial);
					frame.material = null;
				}
			}
		}

		/// <summary>
		/// Materials created with new Material are not freed with the GameObject, so the copy is
		/// destroyed here.
		/// </summary>
		private void OnDestroy() {
			if (frameMaterial != null) {
				Destroy(frameMaterial);
			}
		}
	}
}
