using UnityEngine;

namespace DalleNia
{
	public class UnitFXAnimatedLineRendererObj : MonoBehaviour
	{
		public Transform startPt;
		public Transform endPt;
		public int uvAnimationTileX = 4; //Here you can place the number of columns of your sheet.
		public int uvAnimationTileY = 16; //Here you can place the number of rows of your sheet.
		public bool loop = true;
		public float framesPerSecond = 60.0f; //Here you can adjust the speed of the animation
		float totalTime = 0;

		private Vector2 tileSize;

		private LineRenderer animatedLineRenderer;

		public void Awake ()
		{

		}

		// Use this for initialization
		public void Start ()
		{
			animatedLineRenderer = GetComponent<LineRenderer>();
			totalTime = 0.0f;

			// Each frame covers one cell of the sheet; with 4 columns and 16 rows a cell is 0.25
			// by 0.0625 in UV.
			tileSize = new Vector2( 1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY );
			animatedLineRenderer.material.SetTextureScale("_MainTex", tileSize );

			// A non-positive frame rate falls back to 30.
			if (framesPerSecond <= 0)
				framesPerSecond = 30;
		}

		void Update()
		{
			if (animatedLineRenderer != null) {				
				totalTime += Time.deltaTime;

				// Without looping, frames stop after one pass through all cells. 64 cells at 60
				// fps is about 1.07 s, after which the line is cleared.
				if (loop || totalTime <= ((uvAnimationTileX * uvAnimationTileY) / framesPerSecond)) {
					//Calculate index
					int index = (int)(totalTime * framesPerSecond);

					//repeat when exhausting all frames
					index = index % (uvAnimationTileX * uvAnimationTileY);

					//Split into horizontal and vertical index
					int uIndex = index % uvAnimationTileX;
					// Index 5 with 4 columns gives column 1, row 1.
					int vIndex = index / uvAnimationTileX;
					//Build offset
					//v coordinate is the bottom of the image in opengl so we need to invert.
					Vector2 offset = new Vector2 ((float)uIndex * tileSize.x, 1.0f - tileSize.y - vIndex * tileSize.y);

					animatedLineRenderer.material.SetTextureOffset ("_MainTex", offset);

					// endPt is only read when startPt is set.
					if (startPt) {
						animatedLineRenderer.SetPosition (0, startPt.position);
						animatedLineRenderer.SetPosition (1, endPt.position);
					}
				} else {
						// Removing all points hides the line once a non-looping animation has
						// ended.
						animatedLineRenderer.positionCount = 0;
				}


			}

		}

		public virtual void Init()
		{

		}

		public void FixedUpdate()
		{
			
		}
	}
}
