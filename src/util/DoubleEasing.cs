using System;

namespace aldetor.util
{
    /// <summary>
    /// Animates a double from a start to a target over a duration using a chosen easing curve.
    /// </summary>
    public class DoubleEasing
    {
        private double from;
        private double change;
        private double duration;
        private double elapsed;
        private double current;

        private EasingDoubleEquationDelegate easingEquation;

        private static EasingDoubleEquationDelegate[] easingLookup;

        /// <summary>
        /// Builds an array indexed by the enum's integer value, sized to its largest member, so
        /// lookup is a direct index.
        /// </summary>
        static DoubleEasing()
        {
            int max = 0;
            foreach (object i in System.Enum.GetValues(typeof(SplineEasing)))
            {
                if (max < (int)i)
                    max = (int)i;
            }
            // Enum values left unassigned below keep a null entry, and using one fails when
            // Increase or SetTime invokes it.
            easingLookup = new EasingDoubleEquationDelegate[max + 1];
            easingLookup[(int)SplineEasing.LINEAR] = EasingDoubleEquations.Linear;
            easingLookup[(int)SplineEasing.QUAD_IN] = EasingDoubleEquations.QuadEaseIn;
            easingLookup[(int)SplineEasing.QUAD_OUT] = EasingDoubleEquations.QuadEaseOut;
            easingLookup[(int)SplineEasing.QUAD_INOUT] = EasingDoubleEquations.QuadEaseInOut;
            easingLookup[(int)SplineEasing.QUAD_OUTIN] = EasingDoubleEquations.QuadEaseOutIn;

            easingLookup[(int)SplineEasing.EXPO_IN] = EasingDoubleEquations.ExpoEaseIn;
            easingLookup[(int)SplineEasing.EXPO_OUT] = EasingDoubleEquations.ExpoEaseOut;
            easingLookup[(int)SplineEasing.EXPO_INOUT] = EasingDoubleEquations.ExpoEaseInOut;
            easingLookup[(int)SplineEasing.EXPO_OUTIN] = EasingDoubleEquations.ExpoEaseOutIn;

            easingLookup[(int)SplineEasing.CIRC_IN] = EasingDoubleEquations.CircEaseIn;
            easingLookup[(int)SplineEasing.CIRC_OUT] = EasingDoubleEquations.CircEaseOut;
            easingLookup[(int)SplineEasing.CIRC_INOUT] = EasingDoubleEquations.CircEaseInOut;
            easingLookup[(int)SplineEasing.CIRC_OUTIN] = EasingDoubleEquations.CircEaseOutIn;

            easingLookup[(int)SplineEasing.BOUNCE_IN] = EasingDoubleEquations.BounceEaseIn;
            easingLookup[(int)SplineEasing.BOUNCE_OUT] = EasingDoubleEquations.BounceEaseOut;
            easingLookup[(int)SplineEasing.BOUNCE_INOUT] = EasingDoubleEquations.BounceEaseInOut;
            easingLookup[(int)SplineEasing.BOUNCE_OUTIN] = EasingDoubleEquations.BounceEaseOutIn;

            easingLookup[(int)SplineEasing.BACK_IN] = EasingDoubleEquations.BackEaseIn;
            easingLookup[(int)SplineEasing.BACK_OUT] = EasingDoubleEquations.BackEaseOut;
            easingLookup[(int)SplineEasing.BACK_INOUT] = EasingDoubleEquations.BackEaseInOut;
            easingLookup[(int)SplineEasing.BACK_OUTIN] = EasingDoubleEquations.BackEaseOutIn;

            easingLookup[(int)SplineEasing.SINE_IN] = EasingDoubleEquations.SineEaseIn;
            easingLookup[(int)SplineEasing.SINE_OUT] = EasingDoubleEquations.SineEaseOut;
            easingLookup[(int)SplineEasing.SINE_INOUT] = EasingDoubleEquations.SineEaseInOut;
            easingLookup[(int)SplineEasing.SINE_OUTIN] = EasingDoubleEquations.SineEaseOutIn;

            easingLookup[(int)SplineEasing.CUBIC_IN] = EasingDoubleEquations.CubicEaseIn;
            easingLookup[(int)SplineEasing.CUBIC_OUT] = EasingDoubleEquations.CubicEaseOut;
            easingLookup[(int)SplineEasing.CUBIC_INOUT] = EasingDoubleEquations.CubicEaseInOut;
            easingLookup[(int)SplineEasing.CUBIC_OUTIN] = EasingDoubleEquations.CubicEaseOutIn;

            easingLookup[(int)SplineEasing.QUART_IN] = EasingDoubleEquations.QuartEaseIn;
            easingLookup[(int)SplineEasing.QUART_OUT] = EasingDoubleEquations.QuartEaseOut;
            easingLookup[(int)SplineEasing.QUART_INOUT] = EasingDoubleEquations.QuartEaseInOut;
            easingLookup[(int)SplineEasing.QUART_OUTIN] = EasingDoubleEquations.QuartEaseOutIn;

            easingLookup[(int)SplineEasing.QUINT_IN] = EasingDoubleEquations.QuintEaseIn;
            easingLookup[(int)SplineEasing.QUINT_OUT] = EasingDoubleEquations.QuintEaseOut;
            easingLookup[(int)SplineEasing.QUINT_INOUT] = EasingDoubleEquations.QuintEaseInOut;
            easingLookup[(int)SplineEasing.QUINT_OUTIN] = EasingDoubleEquations.QuintEaseOutIn;

            easingLookup[(int)SplineEasing.ELASTIC_IN] = EasingDoubleEquations.ElasticEaseIn;
            easingLookup[(int)SplineEasing.ELASTIC_OUT] = EasingDoubleEquations.ElasticEaseOut;
            easingLookup[(int)SplineEasing.ELASTIC_INOUT] = EasingDoubleEquations.ElasticEaseInOut;
            easingLookup[(int)SplineEasing.ELASTIC_OUTIN] = EasingDoubleEquations.ElasticEaseOutIn;
        }

        public DoubleEasing(double _from, double _to, double _duration, SplineEasing _easing)
        {
            this.current = _from;
            this.easingEquation = easingLookup[(int)_easing];
            this.from = _from;
            // Stores the difference rather than the target, as the easing delegates take start,
            // change and duration; from 10 to 50 gives change 40.
            this.change = _to - _from;
            this.duration = _duration;
        }

        public DoubleEasing(double _from, double _to, double _duration, EasingDoubleEquationDelegate _easingEquation)
        {
            this.current = _from;
            this.easingEquation = _easingEquation;
            this.from = _from;
            this.change = _to - _from;
            this.duration = _duration;
        }

        public bool EndReached
        {
            get
            {
                // A zero or negative duration counts as finished at once.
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

        public void Increase(double _delta)
        {
            // Skipped for non-positive durations to avoid dividing by zero inside the equations,
            // so Current stays at the start value.
            if (this.duration > 0)
            {
                // Clamped at duration so overshooting frames land exactly on the end value; delta
                // 0.3 at elapsed 0.9 of 1.0 gives 1.0.
                this.elapsed = Math.Min(this.elapsed + _delta, this.duration);
                this.current = easingEquation.Invoke(elapsed, this.from, this.change, this.duration);
            }
        }

        public void SetTime(double _elapsed)
        {
            // Not guarded for zero duration, unlike Increase, so the equation is invoked with a
            // duration of zero.
            this.elapsed = Math.Min(_elapsed, this.duration);
            this.current = easingEquation.Invoke(elapsed, this.from, this.change, this.duration);
        }
    }
}
