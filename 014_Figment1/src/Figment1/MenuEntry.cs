/*
 * A menu item that keeps a selected and an unselected texture plus a selected flag. SetSelected
 * records the choice, Update copies the matching texture into the one Draw renders, and Draw
 * paints it at a third of its size. Update must run at least once before Draw, because the texture
 * to draw is only set there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Figment1
{
    class MenuEntry
    {
        Texture2D selectTexture;
        Texture2D drawTexture;
        Texture2D unselectTexture;
        bool selected;
        public int type;

        public MenuEntry(Texture2D select, Texture2D unselect, int type)
        {
            this.type = type;
            selectTexture = select;
            unselectTexture = unselect;

            selected = false;
        }

        public virtual void Update(GameTime gameTime)
        {
            if (selected == true)
            {
                drawTexture = selectTexture;
            }
            else
            {
                drawTexture = unselectTexture;
            }
        }
        public virtual void Draw(Vector2 position, GameTime gameTime, SpriteBatch spritebatch)
        {

            // The .33 scale shrinks the texture to a third. Height applies the same factor to the
            // selected texture, so a 100-pixel-tall texture reports 33.
            spritebatch.Draw(drawTexture, position, null, Color.White, 0, Vector2.Zero, .33f, SpriteEffects.None, 0);
            
        }
        public void SetSelected(bool select)
        {
            selected = select;
        }
        public int Height()
        {
            return (int)(selectTexture.Height * .33);
        }


    }
}
