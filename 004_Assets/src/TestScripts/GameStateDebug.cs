/*
 * Draws a debug image of a game state into a texture on this object's renderer. RenderGameState
 * fills a CPU-side pixel buffer and marks it dirty. OnWillRenderObject then uploads the buffer to
 * the texture once, so several renders before a draw cost a single upload.
 */
using FixMath.NET;
using DalleNia.Shared;
using DalleNia.State;
using DalleNia.UI;
using UnityEngine;

namespace DalleNia.Test
{
    public class GameStateDebug : MonoBehaviour
    {
        Texture2D texture;
        private Color[] pixels;

        private static Fix64 scale = Fix64.One;
        Fix64 levelWidth = GameConstants.LEVEL_WIDTH * scale;
        Fix64 levelHeight = GameConstants.LEVEL_HEIGHT * scale;
        public bool isDirty = true;

        // Start is called before the first frame update
        void Start()
        {
            // The Fix64 sizes truncate to int, which at scale One gives one pixel per level unit.
            texture = new Texture2D((int)levelWidth, (int)levelHeight, TextureFormat.ARGB32, false);
            GetComponent<Renderer>().material.mainTexture = texture;
            // The buffer holds exactly width × height colors, the count SetPixels expects for the
            // whole texture.
            pixels = new Color[(int)levelWidth * (int)levelHeight];
            // Points the object's forward axis along the main camera's view direction.
            transform.forward = Camera.main.transform.forward;
        }

        public void RenderGameState(GameState gamestate)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Color.black;
            }

            // paint the units
            foreach (GameUnit unit in gamestate.units.Values)
            {
                // Health is truncated before the test, so a unit at 0.5 health counts as dead and
                // is skipped.
                if ((int)unit.Health > 0)
                {
                    RenderUnit(unit);
                }
            }

            isDirty = true;
        }

        private void RenderUnit(GameUnit gu)
        {
        }

        public void OnWillRenderObject()
        {
            // Unity may call this for each camera that renders the object; the dirty flag keeps
            // the upload to one per change.
            if (isDirty)
            {
                texture.SetPixels(pixels);
                texture.Apply(false);
                isDirty = false;
            }
        }

        public void RenderPathFinder(PathFinder pathfinder)
        {
        }
    }
}
