using System.Collections.Generic;

namespace DungeonMans
{
    /// <summary>
    /// The renderer's holder of vertex particle systems: it keeps the game and renderer that the
    /// systems are initialized against.
    /// </summary>
    public class dmVertexParticleManager
    {
        dmGame theGame;
        wg2DRenderer theRenderer;
        List<dmVertexParticleSystem> particleSystems;

        public void Initialize(dmGame _theGame, wg2DRenderer _theRenderer)
        {
            theGame = _theGame;
            theRenderer = _theRenderer;
            particleSystems = new List<dmVertexParticleSystem>();
        }
    }
}
