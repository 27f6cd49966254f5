namespace aldetor.util
{
    /// <summary>
    /// Animates a float from a start to a target over a duration; the float twin of DoubleEasing,
    /// which does the work.
    /// </summary>
    public class ValueEasing
    {
        private DoubleEasing easing;

        public ValueEasing(float _from, float _to, float _duration, SplineEasing _easing)
        {
            easing = new DoubleEasing(_from, _to, _duration, _easing);
        }

        public ValueEasing(float _from, float _to, float _duration, EasingEquationDelegate _easingEquation)
        {
            easing = new DoubleEasing(_from, _to, _duration,
                (_t, _b, _c, _d) => _easingEquation((float)_t, (float)_b, (float)_c, (float)_d));
        }

        public bool EndReached
        {
            get { return easing.EndReached; }
        }

        public float Current
        {
            get { return (float)easing.Current; }
        }

        public void Increase(float _delta)
        {
            easing.Increase(_delta);
        }
    }
}
