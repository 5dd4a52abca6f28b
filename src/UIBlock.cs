/*
 * Names 44 UI block pieces, numbered implicitly in declaration order, so TL_LIGHT is 0, PARCH is
 * 28 and BUTTON_TOP is 43.
 */
namespace DungeonMans
{
    public enum UIBlock
    {

        /// <summary>
        /// Inserting or moving any member shifts the integer value of every member after it.
        /// </summary>
        TL_LIGHT, TR_LIGHT, L_LIGHT2LIGHT, C_LIGHT2LIGHT,
        TL_PARCH, TR_PARCH, BL_LIGHT, BR_LIGHT, R_LIGHT2LIGHT,
        LIGHT, BL_PARCH, BR_PARCH, T_LIGHT, R_LIGHT,
        C_DARK2DARK, C_DARK2LIGHT, T_PARCH, R_PARCH,
        L_LIGHT, B_LIGHT, R_DARK2DARK, R_DARK2LIGHT,
        L_PARCH, B_PARCH, L_DARK, T_DARK, TL_DARK, TR_DARK,
        PARCH, PARCH2, B_DARK, R_DARK, BL_DARK, BR_DARK,
        R_LIGHT2DARK, C_LIGHT2DARK, L_LIGHT2DARK,
        L_DARK2DARK, L_DARK2LIGHT,
        DARK, L_TITLEPARCH, TITLEPARCH, R_TITLEPARCH,
        BUTTON_TOP

    };
}
