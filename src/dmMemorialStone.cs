/*
 * Builds a memorial actor in one of two ways: from a saved player-character record, or as the
 * fixed Crushfeld memorial. Either way it fills in the name, the inscription and the extra
 * sprites. When a hero uses it, a dialog opens with the inscription. When it is drawn, the base
 * sprite is rendered first, then the hero and plaque sprites on top, by briefly swapping the
 * actor's sprite field. Only the hero name and the Crushfeld flag are saved; after loading,
 * PostLoadCleanup looks the record up again by name and rebuilds everything else from it.
 */
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// A memorial: draws a statue (heroSprite) and a plaque over its own stone sprite, and shows its
    /// inscription to a hero who bumps into it.
    /// </summary>
    public class dmMemorialStone : dmUsableActor
    {
        public dmSprite heroSprite, plaqueSprite;
        /// <summary>
        /// Key used after loading to find the player record again; it is null or empty when the
        /// stone was not built from a record.
        /// </summary>
        string strNameOfHero;
        string strInscription;
        /// <summary>
        /// Set only by GenerateCrushfeldMemorial and saved, so PostLoadCleanup can rebuild that
        /// memorial when no hero name resolves to a record.
        /// </summary>
        bool bCrushfeld;

        public void GenerateMemorial(RecordOfPlayerCharacter rec)
        {
            wg2DRenderer theRenderer = dmUtilities.theGame.theRenderer;
            strNameOfHero = rec.strName;
            // The statue sprite is looked up only when the record names one; otherwise heroSprite
            // keeps whatever value it had.
            if (!string.IsNullOrEmpty(rec.strHeroSprite))
                heroSprite = theRenderer.GetSpriteByName(rec.strHeroSprite);
            plaqueSprite = theRenderer.GetSpriteByName("memorial_plaque_sprite");
            Name = "Memorial to " + rec.strName;
            // Example: a record named Bo, level 7, class Warrior, death location "the Crypt", no
            // rival gives "Here stands Bo, level 7 Warrior, who fell in the Crypt." A rival adds a
            // blank line and "Slain by ...".
            strInscription = "Here stands " + rec.strName + ", level " + rec.iFinalLevel + " " + rec.strClassName
                + (string.IsNullOrEmpty(rec.strDeathLocation) ? "." : ", who fell in " + rec.strDeathLocation + ".")
                + (string.IsNullOrEmpty(rec.strEnemyRival) ? "" : "\n\nSlain by " + rec.strEnemyRival + ".");
        }

        public void GenerateCrushfeldMemorial()
        {
            bCrushfeld = true;
            plaqueSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("memorial_plaque_sprite");
            Name = "Memorial to Crushfeld";
            strInscription = "Here lies Crushfeld. The Academy remembers.";
        }

        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            if (!base.UsedByActor(user, theGame))
                return false;
            // A non-hero user still counts as a successful use but gets no dialog, and a stone
            // with no inscription yet shows nothing.
            if (user is dmHero && strInscription != null)
                theGame.SpawnDialog(new dmDialogBox(this, strInscription));
            return true;
        }

        public override List<dmSprite> SpritesToDrawInDialogBox()
        {
            List<dmSprite> sprites = base.SpritesToDrawInDialogBox();
            // The statue is appended after whatever sprites the base class returns.
            if (heroSprite.Name != null)
                sprites.Add(heroSprite);
            return sprites;
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            base.DrawActor(theGame, theRenderer);
            // DrawActor draws whatever is in the sprite field, so the stone's own sprite is kept
            // aside and each extra sprite is swapped in for one more base draw: the statue first,
            // then the plaque over it.
            dmSprite ownSprite = sprite;
            foreach (dmSprite extra in new dmSprite[] { heroSprite, plaqueSprite })
            {
                // Unnamed sprites are skipped, so a memorial without a statue draws only the stone
                // and the plaque.
                if (extra.Name == null)
                    continue;
                sprite = extra;
                base.DrawActor(theGame, theRenderer);
            }
            // Restores the stone's own sprite; without this the actor would keep the plaque as its
            // sprite afterwards.
            sprite = ownSprite;
        }

        public override void WriteToSaveGame(XmlWriter writer)
        {
            writer.WriteStartElement("dmMemorialStone");
            // A null name is saved as an empty string, which PostLoadCleanup treats as "no
            // record".
            writer.WriteElementString("hero", strNameOfHero ?? "");
            writer.WriteElementString("crushfeld", bCrushfeld.ToString().ToLowerInvariant());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // The element is read only when the reader sits on it, and the fields must be read in
            // the same order WriteToSaveGame wrote them: hero, then crushfeld.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmMemorialStone")
            {
                reader.Read();
                strNameOfHero = reader.ReadElementContentAsString();
                bCrushfeld = reader.ReadElementContentAsBoolean();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
            // Requests PostLoadCleanup, because the name, the inscription and the sprites are not
            // saved and must be rebuilt.
            bNeedPostLoadCleanup = true;
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            // A stored name that resolves to a record wins. Otherwise the Crushfeld flag decides.
            // With neither, the stone stays without an inscription.
            RecordOfPlayerCharacter rec = string.IsNullOrEmpty(strNameOfHero) ? null : dmGazetteer.GetRecordOfPlayerCharacter(strNameOfHero);
            if (rec != null)
                GenerateMemorial(rec);
            else if (bCrushfeld)
                GenerateCrushfeldMemorial();
        }
    }
}
