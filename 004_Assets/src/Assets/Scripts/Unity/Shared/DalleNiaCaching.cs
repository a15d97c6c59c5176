namespace DalleNia
{
    public static class DalleNiaCaching
    {
        public static SpriteCache cardTextures = new SpriteCache();
        public static SpriteCache portraits = new SpriteCache();
        public static SpriteCache frames = new SpriteCache();
        public static SpriteCache backing = new SpriteCache();
        public static SpriteCache icons = new SpriteCache();
        public static SpriteCache tokens = new SpriteCache();
        public static SpriteCache inGameSprites = new SpriteCache();
        public static PrefabCache tutorialObjects = new PrefabCache();
        public static PrefabCache unitPrefabs = new PrefabCache();
        public static UnitFXCache unitFX = new UnitFXCache();
        public static MaterialCache materials = new MaterialCache();
        public static TextureCache textures = new TextureCache();
        public static AudioClipCache fxAudioClips = new AudioClipCache();

        public static void ClearAllCache()
        {
            cardTextures.ClearCache();
            portraits.ClearCache();
            frames.ClearCache();
            backing.ClearCache();
            icons.ClearCache();
            tokens.ClearCache();
            inGameSprites.ClearCache();
            tutorialObjects.ClearCache();
            unitPrefabs.ClearCache();
            unitFX.ClearCache();
            materials.ClearCache();
            textures.ClearCache();
            fxAudioClips.ClearCache();
        }
    }
}
