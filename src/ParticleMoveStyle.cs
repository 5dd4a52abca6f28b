namespace DungeonMans
{
    /// <summary>
    /// How a dmParticleEffect moves; read from the "style" key of particle data.
    /// </summary>
    public enum ParticleMoveStyle
    {
        PMS_Direct,
        PMS_Gravity,
        PMS_BobAroundPoint,
        PMS_Static,
        PMS_TowardsDest,
        PMS_Random,
        PMS_Fall,
        PMS_Rise,
        PMS_RotateAroundPoint,
        PMS_Fountain,
        PMS_Meteor,
        PMS_Toss,
        PMS_Gather,
        PMS_CurvedJump
    }
}
