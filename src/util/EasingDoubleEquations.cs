/*
 * Maps elapsed time to an eased value: each curve takes time _t, start _b, change _c and duration
 * _d, scales _t by _d to a 0..1 fraction, and gives _b at _t = 0 and _b + _c at _t = _d, with its
 * own shape in between. Each family writes its In and Out curves directly, while every InOut and
 * OutIn pairs two of them through halves, which splits both the duration and the change in two.
 * Several one-line formulas assign to _t inside the expression and rely on C# evaluating operands
 * left to right, so later reads of _t see the scaled value. _t is meant to stay within 0.._d, and
 * the Circ curves can give NaN outside it.
 */
using System;

namespace aldetor.util
{
    /// <summary>
    /// The standard easing curves in the (time, begin, change, duration) form of
    /// EasingDoubleEquationDelegate. InOut runs the In curve over the first half and the Out curve
    /// over the second; OutIn the other way round.
    /// </summary>
    public static class EasingDoubleEquations
    {
        /// <summary>
        /// The first curve runs at double speed over the first half of the time toward half the
        /// change, and the second starts at the midpoint from _b + _c/2. With _b = 0, _c = 10, _d =
        /// 1, QuadEaseInOut at 0.25 gives QuadEaseIn(0.5, 0, 5, 1) = 1.25, and at 0.75 gives
        /// QuadEaseOut(0.5, 5, 5, 1) = 8.75. Exactly _d/2 takes the second branch.
        /// </summary>
        private static double halves(EasingDoubleEquationDelegate _first, EasingDoubleEquationDelegate _second, double _t, double _b, double _c, double _d)
        {
            if (_t < _d / 2)
                return _first(_t * 2, _b, _c / 2, _d);
            return _second(_t * 2 - _d, _b + _c / 2, _c / 2, _d);
        }

        /// <summary>
        /// A _d of zero divides by zero, which for doubles yields NaN or infinity rather than an
        /// exception.
        /// </summary>
        public static double Linear(double _t, double _b, double _c, double _d) => _c * _t / _d + _b;

        /// <summary>
        /// The assignment scales _t to a fraction before the second factor reads it: at _t = 0.5,
        /// _d = 1, _c = 10 the value is 10 · 0.5 · 0.5 = 2.5 above _b. Putting the bare _t ahead of
        /// the assignment would read the unscaled time.
        /// </summary>
        public static double QuadEaseIn(double _t, double _b, double _c, double _d) => _c * (_t /= _d) * _t + _b;
        public static double QuadEaseOut(double _t, double _b, double _c, double _d) => -_c * (_t /= _d) * (_t - 2) + _b;
        public static double QuadEaseInOut(double _t, double _b, double _c, double _d) => halves(QuadEaseIn, QuadEaseOut, _t, _b, _c, _d);
        public static double QuadEaseOutIn(double _t, double _b, double _c, double _d) => halves(QuadEaseOut, QuadEaseIn, _t, _b, _c, _d);

        /// <summary>
        /// The formula alone gives _b + _c/1024 at _t = 0, since 2^(10·(0 − 1)) = 2^-10, so the
        /// start is returned exactly instead.
        /// </summary>
        public static double ExpoEaseIn(double _t, double _b, double _c, double _d) => _t == 0 ? _b : _c * Math.Pow(2, 10 * (_t / _d - 1)) + _b;
        /// <summary>
        /// The formula ends at _b + _c·(1 − 1/1024), so _t == _d returns _b + _c exactly. The test
        /// is an exact double comparison, so a _t just short of _d still gets the formula.
        /// </summary>
        public static double ExpoEaseOut(double _t, double _b, double _c, double _d) => _t == _d ? _b + _c : _c * (1 - Math.Pow(2, -10 * _t / _d)) + _b;
        public static double ExpoEaseInOut(double _t, double _b, double _c, double _d) => halves(ExpoEaseIn, ExpoEaseOut, _t, _b, _c, _d);
        public static double ExpoEaseOutIn(double _t, double _b, double _c, double _d) => halves(ExpoEaseOut, ExpoEaseIn, _t, _b, _c, _d);

        /// <summary>
        /// CircEaseIn gives NaN once |_t| exceeds _d, and CircEaseOut once _t leaves 0..2·_d,
        /// because Math.Sqrt of a negative number is NaN.
        /// </summary>
        public static double CircEaseIn(double _t, double _b, double _c, double _d) => -_c * (Math.Sqrt(1 - (_t /= _d) * _t) - 1) + _b;
        public static double CircEaseOut(double _t, double _b, double _c, double _d) => _c * Math.Sqrt(1 - (_t = _t / _d - 1) * _t) + _b;
        public static double CircEaseInOut(double _t, double _b, double _c, double _d) => halves(CircEaseIn, CircEaseOut, _t, _b, _c, _d);
        public static double CircEaseOutIn(double _t, double _b, double _c, double _d) => halves(CircEaseOut, CircEaseIn, _t, _b, _c, _d);

        /// <summary>
        /// Four parabolas over the scaled time, split at 1/2.75, 2/2.75 and 2.5/2.75. The factor
        /// 7.5625 equals 2.75², so the first reaches exactly 1 at 1/2.75. Each later parabola is
        /// centred in its segment and touches 1 at both edges: in the second, an offset of 0.5/2.75
        /// gives 7.5625 · (0.5/2.75)² = 0.25, which plus 0.75 makes 1. The bounces therefore dip to
        /// 0.75, 0.9375 and 0.984375 of the change.
        /// </summary>
        public static double BounceEaseOut(double _t, double _b, double _c, double _d)
        {
            if ((_t /= _d) < 1 / 2.75)
                return _c * (7.5625 * _t * _t) + _b;
            if (_t < 2 / 2.75)
                return _c * (7.5625 * (_t -= 1.5 / 2.75) * _t + 0.75) + _b;
            if (_t < 2.5 / 2.75)
                return _c * (7.5625 * (_t -= 2.25 / 2.75) * _t + 0.9375) + _b;
            return _c * (7.5625 * (_t -= 2.625 / 2.75) * _t + 0.984375) + _b;
        }
        /// <summary>
        /// Plays BounceEaseOut backwards and flips it: at _t = 0 the inner call sees _d and returns
        /// _c, giving _b; at _t = _d it returns 0, giving _b + _c.
        /// </summary>
        public static double BounceEaseIn(double _t, double _b, double _c, double _d) => _c - BounceEaseOut(_d - _t, 0, _c, _d) + _b;
        public static double BounceEaseInOut(double _t, double _b, double _c, double _d) => halves(BounceEaseIn, BounceEaseOut, _t, _b, _c, _d);
        public static double BounceEaseOutIn(double _t, double _b, double _c, double _d) => halves(BounceEaseOut, BounceEaseIn, _t, _b, _c, _d);

        private const double BACK = 1.70158;
        /// <summary>
        /// For scaled time below BACK/(BACK + 1), about 0.63, the factor (BACK + 1)·t − BACK is
        /// negative, so the value first moves below _b before rising to _b + _c.
        /// </summary>
        public static double BackEaseIn(double _t, double _b, double _c, double _d) => _c * (_t /= _d) * _t * ((BACK + 1) * _t - BACK) + _b;
        /// <summary>
        /// With t shifted to −1..0, the same factor makes the value pass above _b + _c for roughly
        /// the last 63 % of the time before settling on it at the end.
        /// </summary>
        public static double BackEaseOut(double _t, double _b, double _c, double _d) => _c * ((_t = _t / _d - 1) * _t * ((BACK + 1) * _t + BACK) + 1) + _b;
        public static double BackEaseInOut(double _t, double _b, double _c, double _d) => halves(BackEaseIn, BackEaseOut, _t, _b, _c, _d);
        public static double BackEaseOutIn(double _t, double _b, double _c, double _d) => halves(BackEaseOut, BackEaseIn, _t, _b, _c, _d);

        /// <summary>
        /// The cosine of a quarter turn scaled by the time falls from 1 to 0, so −_c·cos + _c
        /// climbs from 0 to _c.
        /// </summary>
        public static double SineEaseIn(double _t, double _b, double _c, double _d) => -_c * Math.Cos(_t / _d * (Math.PI / 2)) + _c + _b;
        public static double SineEaseOut(double _t, double _b, double _c, double _d) => _c * Math.Sin(_t / _d * (Math.PI / 2)) + _b;
        public static double SineEaseInOut(double _t, double _b, double _c, double _d) => halves(SineEaseIn, SineEaseOut, _t, _b, _c, _d);
        public static double SineEaseOutIn(double _t, double _b, double _c, double _d) => halves(SineEaseOut, SineEaseIn, _t, _b, _c, _d);

        public static double CubicEaseIn(double _t, double _b, double _c, double _d) => _c * (_t /= _d) * _t * _t + _b;
        public static double CubicEaseOut(double _t, double _b, double _c, double _d) => _c * ((_t = _t / _d - 1) * _t * _t + 1) + _b;
        public static double CubicEaseInOut(double _t, double _b, double _c, double _d) => halves(CubicEaseIn, CubicEaseOut, _t, _b, _c, _d);
        public static double CubicEaseOutIn(double _t, double _b, double _c, double _d) => halves(CubicEaseOut, CubicEaseIn, _t, _b, _c, _d);

        public static double QuartEaseIn(double _t, double _b, double _c, double _d) => _c * Math.Pow(_t / _d, 4) + _b;
        /// <summary>
        /// The even fourth power of (t − 1) is never negative, so it is subtracted from 1 here.
        /// QuintEaseOut instead adds 1 to an odd power that stays negative until the end, and both
        /// end at _b + _c.
        /// </summary>
        public static double QuartEaseOut(double _t, double _b, double _c, double _d) => -_c * (Math.Pow(_t / _d - 1, 4) - 1) + _b;
        public static double QuartEaseInOut(double _t, double _b, double _c, double _d) => halves(QuartEaseIn, QuartEaseOut, _t, _b, _c, _d);
        public static double QuartEaseOutIn(double _t, double _b, double _c, double _d) => halves(QuartEaseOut, QuartEaseIn, _t, _b, _c, _d);

        public static double QuintEaseIn(double _t, double _b, double _c, double _d) => _c * Math.Pow(_t / _d, 5) + _b;
        public static double QuintEaseOut(double _t, double _b, double _c, double _d) => _c * (Math.Pow(_t / _d - 1, 5) + 1) + _b;
        public static double QuintEaseInOut(double _t, double _b, double _c, double _d) => halves(QuintEaseIn, QuintEaseOut, _t, _b, _c, _d);
        public static double QuintEaseOutIn(double _t, double _b, double _c, double _d) => halves(QuintEaseOut, QuintEaseIn, _t, _b, _c, _d);

        /// <summary>
        /// Period 0.3 of the duration, amplitude equal to the change.
        /// </summary>
        public static double ElasticEaseIn(double _t, double _b, double _c, double _d)
        {
            // At the exact ends the value is _b or _b + _c directly, because the scaled _t is then
            // 0 or 1.
            if ((_t /= _d) == 0 || _t == 1)
                return _b + _c * _t;
            double p = 0.3, s = p / 4;
            // _t -= 1 shifts the scaled time to −1..0 before Math.Sin reads it, so the growing
            // factor 2^(10·(t − 1)) reaches 1 at the end. The phase s = p/4 makes the sine −1
            // there, so a scaled time just short of 1 lands near _b + _c.
            return -_c * Math.Pow(2, 10 * (_t -= 1)) * Math.Sin((_t - s) * 2 * Math.PI / p) + _b;
        }
        public static double ElasticEaseOut(double _t, double _b, double _c, double _d)
        {
            if ((_t /= _d) == 0 || _t == 1)
                return _b + _c * _t;
            double p = 0.3, s = p / 4;
            // Here the shrinking factor starts at 1, and the same phase makes the sine −1 at
            // scaled time 0. The curve therefore starts near _b and swings about _b + _c with
            // decaying size.
            return _c * Math.Pow(2, -10 * _t) * Math.Sin((_t - s) * 2 * Math.PI / p) + _c + _b;
        }
        public static double ElasticEaseInOut(double _t, double _b, double _c, double _d) => halves(ElasticEaseIn, ElasticEaseOut, _t, _b, _c, _d);
        public static double ElasticEaseOutIn(double _t, double _b, double _c, double _d) => halves(ElasticEaseOut, ElasticEaseIn, _t, _b, _c, _d);
    }
}
