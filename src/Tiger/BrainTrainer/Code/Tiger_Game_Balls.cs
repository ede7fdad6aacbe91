/*
 * Runs a timed stage in which balls of several types move around a plane centred on the origin.
 * Initialise reads the game options, resets the countdown and spawns every ball up front;
 * SpawnBall picks each ball's movement mode, speed, direction and position. Each frame the caller
 * passes a time step to Update, which moves each ball either in a straight line that wraps at the
 * bounds or around a rotated ellipse at a steady speed. HandleTimer counts the stage time down in
 * milliseconds, and Finished reports when it reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BrainTrainer
{
    /// <summary>
    /// Holds one ball's type and motion. Linear balls keep a position and a direction; elliptical
    /// balls keep an origin, semi-axes, a rotation and a current angle. m_bLinear selects which set
    /// of fields Update uses.
    /// </summary>
    class Tiger_Ball_Data
    {
        #region lissajous_constructor
        public Tiger_Ball_Data(int iType, float fOriginX, float fOriginY,
            float fXMul, float fYMul, float fRotation, float fSpeed)
        {
            m_iTypeNumber = iType;
            m_fSpeed = fSpeed;
            m_bLinear = false;

            m_fOriginX = fOriginX;
            m_fOriginY = fOriginY;
            m_fXMul = fXMul;
            m_fYMul = fYMul;
            m_fRotation = fRotation;

            // The angle starts at 0, and the rotation's cosine and sine are cached so Eval does
            // not recompute them on each step. The starting position is therefore the origin plus
            // the X semi-axis turned by the rotation.
            m_fTheta = 0.0f;
            m_fCosR = (float)Math.Cos(m_fRotation);
            m_fSinR = (float)Math.Sin(m_fRotation);

            PointF hPosition = Eval();
            m_fPosX = hPosition.X;
            m_fPosY = hPosition.Y;
        }
        #endregion lissajous_constructor

        #region linear_constructor
        public Tiger_Ball_Data(int iType, float fPosX, float fPosY,
            float fDirectionX, float fDirectionY, float fSpeed)
        {
            m_iTypeNumber = iType;
            m_fPosX = fPosX;
            m_fPosY = fPosY;
            m_fSpeed = fSpeed;

            // The ellipse fields keep their defaults here, since Update never calls Eval for a
            // linear ball.
            m_bLinear = true;
            m_fDirectionX = fDirectionX;
            m_fDirectionY = fDirectionY;
        }
        #endregion linear_constructor

        #region update
        public void Update(float fTimeStep, RectangleF xBounds)
        {
            if (m_bLinear)
            {
                // Moves a distance of speed times time step along the direction; a negative speed
                // moves the ball backwards.
                m_fPosX += (float)(m_fDirectionX * m_fSpeed * fTimeStep);
                m_fPosY += (float)(m_fDirectionY * m_fSpeed * fTimeStep);

                // A point outside the bounds is shifted by whole widths or heights until it is
                // back inside. On the default bounds, an X of 1.3 becomes -0.7. The loops also
                // cope with a step that overshoots by more than one span.
                if (xBounds.Contains(m_fPosX, m_fPosY) == false)
                {
                    // wrap around a bit
                    while (m_fPosX < xBounds.Left)
                    {
                        SizeF hSize = xBounds.Size;
                        m_fPosX += hSize.Width;
                    }

                    while (m_fPosX > xBounds.Right)
                    {
                        SizeF hSize = xBounds.Size;
                        m_fPosX -= hSize.Width;
                    }

                    while (m_fPosY < xBounds.Top)
                    {
                        SizeF hSize = xBounds.Size;
                        m_fPosY += hSize.Height;
                    }

                    while (m_fPosY > xBounds.Bottom)
                    {
                        SizeF hSize = xBounds.Size;
                        m_fPosY -= hSize.Height;
                    }
                }
            }
            else
            {
                // step the angle by the speed over the rate of travel along the ellipse,
                // averaged between the start and the midpoint of the step
                float fSinTheta = (float)Math.Sin(m_fTheta);
                // The angle rate is speed divided by the length of the ellipse's tangent,
                // sqrt(XMul² sin²θ + YMul² cos²θ). The rotation does not change that length, so
                // the ball covers about speed units of arc per unit time whatever the axes are.
                // The rate is sampled at the current angle and again after a trial full step, and
                // the two samples are averaged before the angle is advanced.
                float fCosTheta = (float)Math.Cos(m_fTheta);

                float fThetaInc = (float)(m_fSpeed / (float)Math.Sqrt(
                    ((double)m_fXMul * m_fXMul * fSinTheta * fSinTheta) +
                    ((double)m_fYMul * m_fYMul * fCosTheta * fCosTheta)));
                float fMidTheta = (float)(m_fTheta + (double)fThetaInc * fTimeStep);

                float fMidSin = (float)Math.Sin(fMidTheta);
                float fMidCos = (float)Math.Cos(fMidTheta);

                float fMidThetaInc = (float)(m_fSpeed / (float)Math.Sqrt(
                    ((double)m_fXMul * m_fXMul * fMidSin * fMidSin) +
                    ((double)m_fYMul * m_fYMul * fMidCos * fMidCos)));

                float fFirstInterpolated = (float)(((double)fThetaInc + fMidThetaInc) * 0.5);

                // A negative speed gives a negative rate, so the ball travels round the ellipse
                // the other way.
                m_fTheta = (float)(m_fTheta + (double)fFirstInterpolated * fTimeStep);

                PointF hPos = Eval();

                m_fPosX = hPos.X;
                m_fPosY = hPos.Y;
            }
        }
        #endregion update

        #region properties
        public PointF Position
        {
            get
            {
                return (new PointF(m_fPosX, m_fPosY));
            }
        }

        public int TypeNumber
        {
            get
            {
                return (m_iTypeNumber);
            }
        }
        #endregion properties

        #region eval
        /// <summary>
        /// Returns the point on the ellipse at the current angle: (XMul cos θ, YMul sin θ), rotated
        /// by the stored rotation and offset by the origin.
        /// </summary>
        protected PointF Eval()
        {
            float fCosTheta = (float)Math.Cos(m_fTheta);
            float fSinTheta = (float)Math.Sin(m_fTheta);

            float fEndConstX = (float)(m_fXMul * fCosTheta);
            float fEndConstY = (float)(m_fYMul * fSinTheta);

            PointF hPoint = new PointF(
                (float)(
                (m_fCosR * fEndConstX)
                - (m_fSinR * fEndConstY)
                + m_fOriginX),

                (float)(
                (m_fSinR * fEndConstX)
                + (m_fCosR * fEndConstY)
                + m_fOriginY));

            return (hPoint);
        }
        #endregion eval

        protected int m_iTypeNumber;
        protected float m_fPosX;
        protected float m_fPosY;
        protected float m_fSpeed;
        protected bool m_bLinear;
        protected float m_fDirectionX;
        protected float m_fDirectionY;
        protected float m_fOriginX;
        protected float m_fOriginY;
        protected float m_fXMul;
        protected float m_fYMul;
        protected float m_fRotation;
        protected float m_fTheta;
        protected float m_fCosR;
        protected float m_fSinR;
    } // Tiger_Ball_Data

    internal class Tiger_Game_Balls : Tiger_Game
    {
        public Tiger_Game_Balls()
        {
            m_eType = TIGER_GAME_TYPE.TIGER_GAME_TYPE__BALLS;
        }

        public override void Initialise()
        {
            base.Initialise();

            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Cannot retrieve game options");
            }
            else
            {
                // we can only play with square projections. The balls are spawned
                // on a unit plane so we can only have one game.
                m_fAspectRatio = 1.0f;

                // how long the stage lasts
                m_iTimeRemaining = hOptions.Balls.TimePerStage * 1000;

                // balls that are to be visible
                m_iNumBalls = 0;
                m_hlBallData = new List<Tiger_Ball_Data>(m_iNumBalls);

                // A new generator is created on every Initialise, so NextRound replaces it too.
                m_hRNG = new System.Random();
                int iNumPerType = hOptions.Balls.NumPerType;
                int iNumBalls = hOptions.Balls.NumTypes * iNumPerType;

                // spawn all the balls in advance
                for (int i = 0; i < iNumBalls; ++i)
                {
                    // Integer division groups consecutive indices into types. With 3 types of 4
                    // balls, indices 0-3 get type 0, 4-7 get type 1 and 8-11 get type 2.
                    SpawnBall(i / iNumPerType);
                }
            }
        }

        public override void StartGame()
        {

        }

        public override void Shutdown()
        {

        }

        /// <summary>
        /// Restarting discards the old ball list, respawns every ball, resets the countdown to the
        /// full stage time and sets the aspect ratio back to 1.
        /// </summary>
        public override void NextRound()
        {
            // start again
            Initialise();
        }

        public override void HandleTimer(int iInterval)
        {
            // everything should have counted off the millisecond
            m_iTimeRemaining = (m_iTimeRemaining - iInterval);
            // Clamping at zero stops TimeRemaining going negative when the last interval
            // overshoots.
            if (m_iTimeRemaining < 0)
            {
                m_iTimeRemaining = 0;
            }
        }

        public Tiger_Ball_Data SpawnBall(int iType)
        {
            #region count_bits
            Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
            if (hOptions == null)
            {
                throw new Tiger_Generic_Exception("Cannot retrieve game options");
            }


            // Gathers the modes enabled in the low two bits of the options' Mode mask so that one
            // can be picked uniformly. iMode takes the values 1 then 2, and iBitPointer ends as
            // the number of enabled modes.
            int iBitPointer = 0;
            TIGER_BALL_MODE[] aeModes = new TIGER_BALL_MODE[2];

            for (uint iMode = 1; iMode < 4;
                iMode *= 2)
            {
                if ((hOptions.Balls.Mode & iMode) != 0)
                {
                    aeModes[iBitPointer] = (TIGER_BALL_MODE)iMode;
                    ++iBitPointer;
                }
            }
            #endregion count_bits



            const float k_fPI = (float)Math.PI;

            TIGER_BALL_MODE eMode = aeModes[m_hRNG.Next(0, iBitPointer)];

            // The random angle is the travel direction for a linear ball and the ellipse rotation
            // for an elliptical one.
            float fRotation = (float)((m_hRNG.NextDouble() * k_fPI * 2));
            int iDirectionSign;

            if (m_hRNG.Next(0, 2) != 0)
                iDirectionSign = -1;
            else
                iDirectionSign = 1;

            // Speed is uniform between MinSpeed and MaxSpeed with a random sign. For example, min
            // 0.1 and max 0.3 with a draw of 0.5 gives 0.2 or -0.2.
            float fSpeed = (float)((m_hRNG.NextDouble() *
                (hOptions.Balls.MaxSpeed - hOptions.Balls.MinSpeed)
                + hOptions.Balls.MinSpeed) * iDirectionSign);

            // Start points are uniform over [-0.5, 0.5) on each axis. They become the position of
            // a linear ball or the ellipse centre of an elliptical one.
            float fPosX = (float)(m_hRNG.NextDouble() * 1.0 - 0.5);
            float fPosY = (float)(m_hRNG.NextDouble() * 1.0 - 0.5);

            if (eMode == TIGER_BALL_MODE.TIGER_BALL_MODE__HORIZONTAL)
            {
                m_hlBallData.Add(new Tiger_Ball_Data(iType, fPosX, fPosY,
                    (float)Math.Cos(fRotation), (float)Math.Sin(fRotation), fSpeed));
            }
            else if (eMode == TIGER_BALL_MODE.TIGER_BALL_MODE__LISSAJOUS)
            {
                m_hlBallData.Add(new Tiger_Ball_Data(
                    iType,
                    fPosX,
                    fPosY,
                    (float)(m_hRNG.NextDouble() * 0.5 + 0.2),
                    (float)(m_hRNG.NextDouble() * 0.5 + 0.2),
                    fRotation,
                    fSpeed));
            }
            else
            {
                throw new Tiger_Generic_Exception("Unrecognised ball mode");
            }
            // The counter rises only after a successful add, so it stays equal to the list length
            // that Update relies on.
            ++m_iNumBalls;

            Tiger_Ball_Data hRet = m_hlBallData[m_hlBallData.Count - 1];
            return (hRet);
        }

        public void Update(float fTimeStep)
        {
            // update all the balls, checking to see if they need to change direction, then
            // calculate positions. Balls are defined on a 1 unit plane
            RectangleF xBounds = new RectangleF(-1.0f, -m_fAspectRatio, 2.0f,
                (float)(2.0 * m_fAspectRatio));

            // The bounds are X in [-1, 1] and Y in [-aspect, aspect], and only linear balls use
            // them. The loop runs to m_iNumBalls rather than to the list's count.
            for (int i = 0; i < m_iNumBalls; ++i)
            {
                m_hlBallData[i].Update(fTimeStep, xBounds);
            }
        }

        /// <summary>
        /// Access the balls
        /// </summary>
        public List<Tiger_Ball_Data> BallData
        {
            get
            {
                return (m_hlBallData);
            }
        }

        /// <summary>
        /// Get or set the aspect ratio. Object X coords are on [-1.0f, 1.0f] so
        /// the aspect ratio is for swapping the Y coordinates only.
        /// </summary>
        public float InterfaceAspectRatio
        {
            get
            {
                return (m_fAspectRatio);
            }

            set
            {
                m_fAspectRatio = value;
            }
        }

        /// <summary>
        /// Time remaining in seconds
        /// </summary>
        public int TimeRemaining
        {
            get
            {
                // Converts milliseconds to whole seconds by integer division, so 2500 ms shows as
                // 2.
                return (m_iTimeRemaining / 1000);
            }
        }

        /// <summary>
        /// Simple to determine when we're going to count down.
        /// </summary>
        public override bool Finished
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Becomes true once HandleTimer has brought the count to zero. It is also true
                // before Initialise sets the time, while the field is still 0.
                return (m_iTimeRemaining <= 0);
            }
        }

        public override int Stage
        {
            get
            {
                return (m_iStage);
            }
        }

        /// <summary>
        /// Have all the stages been finished (for the round)
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool AllStagesFinished()
        {
            Tiger_Game_Options hGameOptions = Game_Data_System.GetGameOptions();

            // The stage is compared with MaxStages for exact equality, so a stage number past the
            // maximum reports false.
            if (hGameOptions.Stage == hGameOptions.Balls.MaxStages)
            {
                return (true);
            }

            return (false);
        }

        protected int m_iNumBalls;

        /// <summary>
        /// How many milliseconds to go
        /// </summary>
        protected int m_iTimeRemaining;
        protected List<Tiger_Ball_Data> m_hlBallData;
        protected float m_fAspectRatio;
        protected System.Random m_hRNG;
    } // Tiger_Game_Balls
} // BrainTrainer
