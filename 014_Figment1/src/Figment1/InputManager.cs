/*
 * Reads one player's gamepad and the keyboard each time GetInput is called, and turns them into
 * public flags and a horizontal movement value for other code to read. Either device can trigger
 * each action, except camera pushes, which come only from the gamepad. Actions are only polled,
 * except special attacks and uppercuts, which fire only on the frame Y or R is first pressed.
 * Movement is checked first, against the attack and jump flags from the previous call, because
 * those flags are overwritten further down.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace Figment1
{
    class InputManager
    {
        /// <summary>
        /// The is* flags are rewritten on every GetInput call. The was* flags are only read here,
        /// except wasButtonDown.
        /// </summary>
        public bool isSpecialing = false;
        public bool isPunching = false;
        public bool isUpperCut = false;
        public bool isJumping = false;
        public bool camerapushLeft = false;
        public bool camerapushRight = false;
        public bool camerapushUp = false;
        public bool camerapushDown = false;
        public bool isTakeDamage = false;
        public bool isRight = false;
        public bool isLeft = false;
        public bool isUp = false;
        public bool doorUp = false;
        public bool isDown = false;
        public bool isDodging = false;
        public bool isSpiking = false;

        public bool wasSpecialing = false;
        public bool wasUp = false;
        public bool wasPunching = false;
        public bool wasUpperCut = false;
        public bool wasJumping = false;
        public bool wasThrowing = false;
        public bool wasGuarding = false;
        public bool wasTakeDamage = false;
        public bool wasDodging = false;
        public bool wasSpiking = false;

        public bool emoteYes = false;
        public bool emoteNo = false;
        public bool emoteHappy = false;
        public bool emoteMad = false;

        /// <summary>
        /// Holds whether Y or R was down on the previous call. It is compared against the current
        /// state to detect the frame a press begins.
        /// </summary>
        public bool wasButtonDown = false;

        /// <summary>
        /// Holds -1 to 1. When no horizontal input arrives, or movement is blocked, this keeps
        /// whatever value it already had.
        /// </summary>
        public float movement = 0.0f;

        public void GetInput(PlayerIndex pix, bool dashAward)
        {
            GamePadState gamepad = GamePad.GetState(pix);
            KeyboardState keyboard = Keyboard.GetState();
            // Get horizontal movement.
            if (gamepad.IsButtonDown(Buttons.DPadLeft) || keyboard.IsKeyDown(Keys.Left))
            {
                // isPunching, isSpecialing and isJumping still hold the previous call's values
                // here, because they are assigned below. Being in a jump, now or on the previous
                // frame, lets movement through even while attacking or guarding.
                if ((!isPunching && !isSpecialing && !wasGuarding && !wasPunching && !wasSpecialing && !wasThrowing) || isJumping || wasJumping)//not moving if attacking or guarding
                    movement = -1.0f;
            }
            else if (gamepad.IsButtonDown(Buttons.DPadRight) || keyboard.IsKeyDown(Keys.Right))
            {
                if ((!isPunching && !isSpecialing && !wasGuarding && !wasPunching && !wasSpecialing && !wasThrowing) || isJumping || wasJumping)
                    movement = 1.0f;
            }
            // Stick input is checked after the D-pad, so it overrides it. A partial tilt gives a
            // third of its value: X = 0.6 gives movement 0.2. A tilt of exactly 0.9 matches
            // neither test and leaves the earlier value in place.
            if (Math.Abs(gamepad.ThumbSticks.Left.X) < 0.9 && Math.Abs(gamepad.ThumbSticks.Left.X) > 0.1)
            {
                if ((!isPunching && !isSpecialing && !wasGuarding && !wasPunching && !wasSpecialing && !wasThrowing) || isJumping || wasJumping)
                    movement = gamepad.ThumbSticks.Left.X / 3;
            }
            if (Math.Abs(gamepad.ThumbSticks.Left.X) > 0.9)
            {
                if ((!isPunching && !isSpecialing && !wasGuarding && !wasPunching && !wasSpecialing && !wasThrowing) || isJumping || wasJumping)
                {
                    if (gamepad.ThumbSticks.Left.X > 0)
                    {
                        movement = 1.0f;
                    }
                    else
                    {
                        movement = -1.0f;
                    }
                }
            }

            // Check for jump.
            isJumping =
                gamepad.IsButtonDown(Buttons.A) ||
                keyboard.IsKeyDown(Keys.Space);
            //check for punch
            isPunching =
                gamepad.IsButtonDown(Buttons.X) ||
                keyboard.IsKeyDown(Keys.F);
            isUp = gamepad.IsButtonDown(Buttons.DPadUp) || gamepad.ThumbSticks.Left.Y > 0.05F || keyboard.IsKeyDown(Keys.Up);
            // Uses the same inputs as isUp but needs a firmer stick push (0.2 instead of 0.05).
            doorUp = gamepad.IsButtonDown(Buttons.DPadUp) || gamepad.ThumbSticks.Left.Y > 0.2F || keyboard.IsKeyDown(Keys.Up);
            isDown = gamepad.IsButtonDown(Buttons.DPadDown) || gamepad.ThumbSticks.Left.Y < -0.05F || keyboard.IsKeyDown(Keys.Down);
            isRight = gamepad.IsButtonDown(Buttons.DPadRight) || gamepad.ThumbSticks.Left.X > 0.05F || keyboard.IsKeyDown(Keys.Right);
            isLeft = gamepad.IsButtonDown(Buttons.DPadLeft) || gamepad.ThumbSticks.Left.X < -0.05F || keyboard.IsKeyDown(Keys.Left);
            // Dodging can only turn on when the caller passes dashAward as true.
            isDodging = dashAward &&
                (gamepad.Triggers.Left > 0.05f || gamepad.IsButtonDown(Buttons.LeftShoulder) || keyboard.IsKeyDown(Keys.D));
            // Fires only when wasButtonDown is false, so it is true for just the first frame of a
            // Y or R press. The gamepad side excludes only the D-pad here, not the stick.
            isSpecialing = ((gamepad.IsButtonDown(Buttons.Y) && !gamepad.IsButtonDown(Buttons.DPadDown) && !gamepad.IsButtonDown(Buttons.DPadUp))
                || (keyboard.IsKeyDown(Keys.R) && !keyboard.IsKeyDown(Keys.Up) && !keyboard.IsKeyDown(Keys.Down))) && !wasButtonDown;
            isUpperCut = (gamepad.IsButtonDown(Buttons.Y) && (gamepad.IsButtonDown(Buttons.DPadUp) || gamepad.ThumbSticks.Left.Y > 0.8) ||
                (keyboard.IsKeyDown(Keys.R) && keyboard.IsKeyDown(Keys.Up))) && !wasButtonDown;
            // Unlike special and uppercut, this has no wasButtonDown check, so it stays true on
            // every frame the combination is held.
            isSpiking = (gamepad.IsButtonDown(Buttons.Y) && (gamepad.IsButtonDown(Buttons.DPadDown) || gamepad.ThumbSticks.Left.Y < -0.8) ||
                (keyboard.IsKeyDown(Keys.R) && keyboard.IsKeyDown(Keys.Down)));
            // Uppercut and spike win over special. With Y held and stick Y at 0.85, isSpecialing
            // starts true (the D-pad is not pressed), isUpperCut is true, so isSpecialing ends
            // false.
            isSpecialing = isSpecialing && !isUpperCut && !isSpiking;
            isTakeDamage = keyboard.IsKeyDown(Keys.Q);
            // Must run after the three attack flags above. If it were set earlier, the current
            // press would count as already held, and special and uppercut would never fire.
            wasButtonDown = gamepad.IsButtonDown(Buttons.Y) || keyboard.IsKeyDown(Keys.R);

            // The right trigger (past 0.05) or right shoulder works as a modifier, combined with
            // the right stick pushed past 0.5 in one direction.
            camerapushLeft = ((gamepad.Triggers.Right > 0.05f || gamepad.IsButtonDown(Buttons.RightShoulder)) && gamepad.ThumbSticks.Right.X < -0.5);
            camerapushRight = ((gamepad.Triggers.Right > 0.05f || gamepad.IsButtonDown(Buttons.RightShoulder)) && gamepad.ThumbSticks.Right.X > 0.5);
            camerapushUp = ((gamepad.Triggers.Right > 0.05f || gamepad.IsButtonDown(Buttons.RightShoulder)) && gamepad.ThumbSticks.Right.Y > 0.5);
            camerapushDown = ((gamepad.Triggers.Right > 0.05f || gamepad.IsButtonDown(Buttons.RightShoulder)) && gamepad.ThumbSticks.Right.Y < -0.5);
            //emotes
            emoteYes = (gamepad.ThumbSticks.Right.Y > 0.8 || keyboard.IsKeyDown(Keys.I)) && !(gamepad.Triggers.Right > 0.05f || gamepad.IsButtonDown(Buttons.RightShoulder));
            // Emotes need the right stick past 0.8 (or I/K/L/J) and are blocked while the camera
            // modifier is held, so one stick motion never does both.
            emoteNo = (gamepad.ThumbSticks.Right.Y < -0.8 || keyboard.IsKeyDown(Keys.K)) && !(gamepad.Triggers.Right > 0.05f || gamepad.IsButtonDown(Buttons.RightShoulder));
            emoteHappy = (gamepad.ThumbSticks.Right.X > 0.8 || keyboard.IsKeyDown(Keys.L)) && !(gamepad.Triggers.Right > 0.05f || gamepad.IsButtonDown(Buttons.RightShoulder));
            emoteMad = (gamepad.ThumbSticks.Right.X < -0.8 || keyboard.IsKeyDown(Keys.J)) && !(gamepad.Triggers.Right > 0.05f || gamepad.IsButtonDown(Buttons.RightShoulder));
        }
    }
}
