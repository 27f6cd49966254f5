namespace aldetor.util
{
	/// <summary>
	/// Float Equation function
	/// 
	/// t: The current time (some value between 0 and duration)
	/// b: beginning value (some value usually equal to 0)
	/// c: change value (difference between initial and final value)
	/// d: duration (total time of the valueDifference)
	/// </summary>
	/// <param name="_t">current time</param>
	/// <param name="_b">value begin</param>
	/// <param name="_c">change in value</param>
	/// <param name="_d">duration</param>
	public delegate float EasingEquationDelegate( float _t, float _b, float _c, float _d );
}
