/*
 * Eases a double from a start value to an end value over a duration. The easing equation is taken
 * either from a static table indexed by the easing enum or from a delegate supplied by the caller.
 * The caller advances time with Increase, or sets it outright with SetTime, and then reads
 * Current. Every equation receives the elapsed time, the start value, the total change and the
 * duration, in that order. Elapsed time never exceeds the duration, and EndReached reports when it
 * has hit the duration.
 */
using System;

namespace aldetor.util
{
    public class DoubleEasing
    {
        /// <summary>
        /// from and change define the curve: the value is from at time 0 and from + change at the
        /// end.
        /// </summary>
        private double from;
        private double change;
        private double duration;
        private double elapsed;
        private double current;

        private EasingDoubleEquationDelegate easingEquation;

        /// <summary>
        /// Shared by every instance and indexed by each enum member's integer value. It is filled
        /// once by the static constructor.
        /// </summary>
        private static EasingDoubleEquationDelegate[] easingLookup;

        /// <summary>
        /// Sizes the table to the largest enum value plus one, so every member's integer is a valid
        /// index. For example, if the largest value is 39, the table has 40 slots. Each member
        /// listed below then gets its equation.
        /// </summary>
        static DoubleEasing()
        {
            int max = 0;
            foreach (object i in System.Enum.GetValues(typeof(SplineEasing)))
            {
                if (max < (int)i)
                    max = (int)i;
            }
            easingLookup = new EasingDoubleEquationDelegate[max + 1];
            easingLookup[(int)SplineEasing.Linear] = EasingDoubleEquations.Linear;
            easingLookup[(int)SplineEasing.QuadIn] = EasingDoubleEquations.QuadEaseIn;
            easingLookup[(int)SplineEasing.QuadOut] = EasingDoubleEquations.QuadEaseOut;
            easingLookup[(int)SplineEasing.QuadInOut] = EasingDoubleEquations.QuadEaseInOut;
            easingLookup[(int)SplineEasing.QuadOutIn] = EasingDoubleEquations.QuadEaseOutIn;

            easingLookup[(int)SplineEasing.ExpoIn] = EasingDoubleEquations.ExpoEaseIn;
            easingLookup[(int)SplineEasing.ExpoOut] = EasingDoubleEquations.ExpoEaseOut;
            easingLookup[(int)SplineEasing.ExpoInOut] = EasingDoubleEquations.ExpoEaseInOut;
            easingLookup[(int)SplineEasing.ExpoOutIn] = EasingDoubleEquations.ExpoEaseOutIn;

            easingLookup[(int)SplineEasing.CircIn] = EasingDoubleEquations.CircEaseIn;
            easingLookup[(int)SplineEasing.CircOut] = EasingDoubleEquations.CircEaseOut;
            easingLookup[(int)SplineEasing.CircInOut] = EasingDoubleEquations.CircEaseInOut;
            easingLookup[(int)SplineEasing.CircOutIn] = EasingDoubleEquations.CircEaseOutIn;

            easingLookup[(int)SplineEasing.BounceIn] = EasingDoubleEquations.BounceEaseIn;
            easingLookup[(int)SplineEasing.BounceOut] = EasingDoubleEquations.BounceEaseOut;
            easingLookup[(int)SplineEasing.BounceInOut] = EasingDoubleEquations.BounceEaseInOut;
            easingLookup[(int)SplineEasing.BounceOutIn] = EasingDoubleEquations.BounceEaseOutIn;

            easingLookup[(int)SplineEasing.BackIn] = EasingDoubleEquations.BackEaseIn;
            easingLookup[(int)SplineEasing.BackOut] = EasingDoubleEquations.BackEaseOut;
            easingLookup[(int)SplineEasing.BackInOut] = EasingDoubleEquations.BackEaseInOut;
            easingLookup[(int)SplineEasing.BackOutIn] = EasingDoubleEquations.BackEaseOutIn;

            easingLookup[(int)SplineEasing.SineIn] = EasingDoubleEquations.SineEaseIn;
            easingLookup[(int)SplineEasing.SineOut] = EasingDoubleEquations.SineEaseOut;
            easingLookup[(int)SplineEasing.SineInOut] = EasingDoubleEquations.SineEaseInOut;
            easingLookup[(int)SplineEasing.SineOutIn] = EasingDoubleEquations.SineEaseOutIn;

            easingLookup[(int)SplineEasing.CubicIn] = EasingDoubleEquations.CubicEaseIn;
            easingLookup[(int)SplineEasing.CubicOut] = EasingDoubleEquations.CubicEaseOut;
            easingLookup[(int)SplineEasing.CubicInOut] = EasingDoubleEquations.CubicEaseInOut;
            easingLookup[(int)SplineEasing.CubicOutIn] = EasingDoubleEquations.CubicEaseOutIn;

            easingLookup[(int)SplineEasing.QuartIn] = EasingDoubleEquations.QuartEaseIn;
            easingLookup[(int)SplineEasing.QuartOut] = EasingDoubleEquations.QuartEaseOut;
            easingLookup[(int)SplineEasing.QuartInOut] = EasingDoubleEquations.QuartEaseInOut;
            easingLookup[(int)SplineEasing.QuartOutIn] = EasingDoubleEquations.QuartEaseOutIn;

            easingLookup[(int)SplineEasing.QuintIn] = EasingDoubleEquations.QuintEaseIn;
            easingLookup[(int)SplineEasing.QuintOut] = EasingDoubleEquations.QuintEaseOut;
            easingLookup[(int)SplineEasing.QuintInOut] = EasingDoubleEquations.QuintEaseInOut;
            easingLookup[(int)SplineEasing.QuintOutIn] = EasingDoubleEquations.QuintEaseOutIn;

            easingLookup[(int)SplineEasing.ElasticIn] = EasingDoubleEquations.ElasticEaseIn;
            easingLookup[(int)SplineEasing.ElasticOut] = EasingDoubleEquations.ElasticEaseOut;
            easingLookup[(int)SplineEasing.ElasticInOut] = EasingDoubleEquations.ElasticEaseInOut;
            easingLookup[(int)SplineEasing.ElasticOutIn] = EasingDoubleEquations.ElasticEaseOutIn;
        }

        /// <summary>
        /// Stores the distance to travel rather than the end value. For example, easing from 10 to
        /// 4 stores change as -6. Current equals the start value before the first step, and elapsed
        /// starts at 0.
        /// </summary>
        public DoubleEasing(double _from, double _to, double _duration, SplineEasing _easing)
        {
            this.current = _from;
            this.easingEquation = easingLookup[(int)_easing];
            this.from = _from;
            this.change = _to - _from;
            this.duration = _duration;
        }

        /// <summary>
        /// Takes any equation with the same parameter order instead of looking one up from the
        /// enum.
        /// </summary>
        public DoubleEasing(double _from, double _to, double _duration, EasingDoubleEquationDelegate _easingEquation)
        {
            this.current = _from;
            this.easingEquation = _easingEquation;
            this.from = _from;
            this.change = _to - _from;
            this.duration = _duration;
        }

        /// <summary>
        /// With a duration of zero or below, this is true at once, because elapsed starts at 0.
        /// </summary>
        public bool EndReached
        {
            get
            {
                return this.elapsed >= this.duration;
            }
        }

        public double Current
        {
            get
            {
                return this.current;
            }
        }

        /// <summary>
        /// Adds the delta to the elapsed time and caps the total at the duration, so Current stops
        /// exactly on the curve's end. For example, with a duration of 2, an elapsed time of 1.5
        /// and a delta of 1, elapsed becomes 2 and Current becomes from + change for equations that
        /// end there.
        /// </summary>
        public void Increase(double _delta)
        {
            // Non-positive durations skip the equations, which would divide by zero, and land on
            // the end value.
            if (this.duration > 0)
            {
                this.elapsed = Math.Min(this.elapsed + _delta, this.duration);
                this.current = easingEquation.Invoke(elapsed, this.from, this.change, this.duration);
            }
            else
            {
                this.current = this.from + this.change;
            }
        }

        /// <summary>
        /// Jumps to an absolute time instead of adding to the current one. Values beyond the
        /// duration are capped to it, and Current is recomputed right away.
        /// </summary>
        public void SetTime(double _elapsed)
        {
            this.elapsed = Math.Min(_elapsed, this.duration);
            this.current = easingEquation.Invoke(elapsed, this.from, this.change, this.duration);
        }
    }
}
