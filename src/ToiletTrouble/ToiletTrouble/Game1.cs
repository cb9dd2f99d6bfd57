/*
 * Runs a side-scrolling jump game: a tilting toilet sprite falls under gravity, jumps while Space
 * is held, and scores while touching blocks that scroll left, while a missile flies in at its
 * height from time to time. All movement, input, collision and spawning happens inside Draw. Block
 * and missile speeds are counted in pixels per frame, and only the toilet's vertical motion scales
 * with elapsed time. Fields carry the state between frames: a five-slot ring of block rectangles
 * with a spawn index, the toilet's height and velocity, and a missile countdown. A missile hit
 * stops the music, plays two sounds, shows a message box and exits.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ToiletTrouble
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont font;
        Texture2D toilet;
        Texture2D block;
        SoundEffect alertSound;
        Texture2D rocketAtlas;
        SoundEffect toiletDeath;
        SoundEffect explosion;
        float toiletVelocity;
        /// <summary>
        /// Height is measured upward from the ground, and the screen Y is GROUND_HEIGHT -
        /// toiletHeight, so 256 draws at Y 512.
        /// </summary>
        float toiletHeight = 256;
        const int GROUND_HEIGHT = 768;
        /// <summary>
        /// Sweeps from 0 to 63 and back, one step per frame; it drives both the tilt angle and the
        /// missile flame frame.
        /// </summary>
        byte toiletRotateTimer;
        bool toiletRotateRight = true;
        /// <summary>
        /// LoadContent fills only slot 0. The other slots stay as empty rectangles, which contain
        /// no point, until they are recycled.
        /// </summary>
        Rectangle[] blocks = new Rectangle[5];
        /// <summary>
        /// Index of the newest block; its crossing of the left edge triggers the next spawn.
        /// </summary>
        int blockCounter;
        int toiletX = 100;
        int toiletScore;
        int missileHeight;
        int missileTimer;
        int missileMinTime = 180;
        int missileMaxTime = 600;
        bool missileActive;
        int missileX = 1024;
        int missileY = 384;
        /// <summary>
        /// Frames to wait before the next missile; 300 for the first one.
        /// </summary>
        int missileTargetTime = 300;
        Random rand = new Random();
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);

            graphics.PreferredBackBufferWidth = 1024;
            graphics.PreferredBackBufferHeight = 768;
            Content.RootDirectory = "Content";
            // Takes the WinForms form behind the game window and gives it a fixed, non-resizable
            // border.
            System.Windows.Forms.Form ourParent = System.Windows.Forms.Control.FromHandle(this.Window.Handle).FindForm();
            ourParent.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
           
            this.IsMouseVisible = true;
        }

       

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(Content.Load<Song>("Ghostpocalypse - 7 Master"));
            font = Content.Load<SpriteFont>("SpriteFont1");
            toilet = Content.Load<Texture2D>("toilet");
            block = Content.Load<Texture2D>("block");
            // The first block starts at the right edge: Y 384, 1000 wide, 32 tall.
            blocks[blockCounter] = new Rectangle(1024, 384, 1000, 32);
            alertSound = Content.Load<SoundEffect>("alert");
            rocketAtlas = Content.Load<Texture2D>("missile");
            toiletDeath = Content.Load<SoundEffect>("rip bozo");
            explosion = Content.Load<SoundEffect>("weap_shotgun");
          
          
        }

        


       

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.SlateGray);
            spriteBatch.Begin();
            spriteBatch.DrawString(font, "Time: " + gameTime.TotalGameTime.ToString(), Vector2.Zero, Color.Red);
           
            spriteBatch.DrawString(font, "Toilet Trouble 2", new Vector2(10, 40), Color.Yellow);
            spriteBatch.DrawString(font, "Score" + toiletScore, new Vector2(512, 0), Color.Green);
            spriteBatch.DrawString(font, "press Space to Jump....", new Vector2(5, 700), Color.Blue);
            spriteBatch.DrawString(font, "Go on blocks to get points++!", new Vector2(512, 700), Color.Purple);
            spriteBatch.DrawString(font, "AVOID THE MISSILE.", new Vector2(512, 650), Color.Purple);

            for (int i = 0; i < 5; i++)
            {
                // Blocks move 7 pixels per frame. The contact test uses a point 64 pixels below
                // the toilet's drawn position. A hit sets the velocity to 2 and adds one point
                // each frame, so the toilet rests on the block, rising by about 2/60 pixel per
                // 1/60 s step.
                blocks[i].X -= 7;
                spriteBatch.Draw(block, blocks[i], Color.White);
                if (blocks[i].Contains(new Point(toiletX, (int)(-toiletHeight) + GROUND_HEIGHT + 64)))
                {
                    toiletVelocity = 2;
                    toiletScore++;
                }
            }
            // Only the newest slot is checked. Once its left edge passes 0, the next slot in the
            // ring is overwritten with a random block: Y 256–511, width 32–1023, height 16–63
            // (upper bounds exclusive). Older blocks keep scrolling until their slot comes round
            // again.
            if (blocks[blockCounter].X < 0)
            {
                blockCounter++;
                if (blockCounter == 5)
                {
                    blockCounter = 0;
                }
                blocks[blockCounter] = new Rectangle(1024, rand.Next(256, 512), rand.Next(32, 1024), rand.Next(16, 64));
            }

            //Draw Toilet
            spriteBatch.Draw(toilet, new Vector2(toiletX, -toiletHeight + GROUND_HEIGHT), null, Color.Brown * 0.5f, MathHelper.ToRadians(-32 + toiletRotateTimer)*0.5f, new Vector2(128, 128), 0.5f, SpriteEffects.None, 0);

            // Holding Space resets the upward speed to 400 every frame, so the toilet keeps
            // climbing.
            if (Keyboard.GetState().IsKeyDown(Keys.Space))
            {
                toiletVelocity = 400;
            }

            // Gravity is 1000 px/s². Once the toilet is at or below 128 and not rising, it stops
            // moving and loses one point per frame.
            if (toiletHeight > 128 || toiletVelocity > 0)
            {
                toiletHeight += toiletVelocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
                toiletVelocity -= (float)gameTime.ElapsedGameTime.TotalSeconds * 1000f;
                
            }
            else
            {
                toiletScore--;
            }

            // The angle is (-32 + timer) * 0.5 degrees, which swings between -16 and +15.5.
            if (toiletRotateRight)
            {
                toiletRotateTimer++;
                if (toiletRotateTimer == 63)
                {
                    toiletRotateRight = false;

                }
            }
            else
            {
                toiletRotateTimer--;
                if (toiletRotateTimer == 0)
                {
                    toiletRotateRight = true;
                }
            }

            // This draw uses the height just updated. The brown half-transparent copy drawn
            // earlier shows the previous frame's height, which leaves a trail.
            spriteBatch.Draw(toilet, new Vector2(toiletX, -toiletHeight + GROUND_HEIGHT), null, Color.White, MathHelper.ToRadians(-32 + toiletRotateTimer) * 0.5f, new Vector2(128, 128), 0.5f, SpriteEffects.None, 0);

            // Odd timer values pick the second flame row, so the flame frame alternates on every
            // frame.
            bool fireFrame = toiletRotateTimer % 2 == 1;



            if (missileActive)
            {
                Rectangle missileBox = new Rectangle(missileX - 32, missileY - 16, 64, 32);
                // The atlas holds the body at row 0 and two flame frames at rows 32 and 64, which
                // are drawn over the body.
                spriteBatch.Draw(rocketAtlas, missileBox, new Rectangle(0, 0, 64, 32), Color.White);
                if (fireFrame)
                {
                    spriteBatch.Draw(rocketAtlas, missileBox, new Rectangle(0, 64, 64, 32), Color.White);
                }
                else
                {
                    spriteBatch.Draw(rocketAtlas, missileBox, new Rectangle(0, 32, 64, 32), Color.White);
                }
                missileX -= 14;
                bool rocketOffscreen = missileX < -64;
                int toiletYPos = GROUND_HEIGHT - (int)toiletHeight;
                // A hit needs the missile centre strictly within 30 pixels horizontally and 50
                // pixels vertically of the toilet's screen position.
                bool rocketKOd = missileX < toiletX + 30 && missileX > toiletX - 30 && missileY < toiletYPos + 50 && missileY > toiletYPos - 50;
                if (rocketOffscreen || rocketKOd)
                {
                    missileActive = false;
                    missileTargetTime = rand.Next(missileMinTime, missileMaxTime);
                    missileTimer = 0;
                    if (rocketKOd)
                    {
                        // The timer is reset before the message box blocks, and Exit follows once
                        // the box is closed.
                        MediaPlayer.Stop();
                        explosion.Play();
                        toiletDeath.Play();
                        System.Windows.Forms.MessageBox.Show("You lost! Score:" + toiletScore);
                        this.Exit();
                    }
                }
            }
            if(!missileActive)
            {
                // Counts frames while no missile is active. The next wait is Random.Next(180, 600)
                // frames, so 180 to 599.
                missileTimer +=1;
                if(missileTimer >= missileTargetTime)
                {
                    missileActive = true;
                    // The missile spawns just off the right edge at the toilet's current screen Y,
                    // offset by -10 to 9 pixels.
                    missileX= 1024+64;
                    int toiletYPos = GROUND_HEIGHT - (int)toiletHeight;
                    missileY = toiletYPos+rand.Next(-10, 10);
                    missileTimer = 0;
                    alertSound.Play();
                }
            }

           
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }

    
}
