namespace aldetor.util
{
    /// <summary>
    /// Float easing curves in the (time, begin, change, duration) form of EasingEquationDelegate.
    /// </summary>
    public static class EasingEquations
    {
        public static float CubicEaseIn(float _t, float _b, float _c, float _d)
        {
            _t /= _d;
            return _c * _t * _t * _t + _b;
        }

        public static float CubicEaseOut(float _t, float _b, float _c, float _d)
        {
            _t = _t / _d - 1f;
            return _c * (_t * _t * _t + 1f) + _b;
        }
    }
}
