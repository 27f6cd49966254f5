/*
 * Computes a balancing value from an integer input using one of several formula types, with fixed
 * per-input values that override the formula. Unity serializes those overrides as a list, and
 * OnAfterDeserialize rebuilds the dictionary lookup from it; changes made to the list in code need
 * another UpdateExceptionLookup call. The Gen_ types read a coefficient list whose length must
 * match GetCoefficientCount. The other types use A, B, C, or the sample points as a step table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.balancing
{
	[Serializable]
	public class BalancingFormula : ISerializationCallbackReceiver
	{
		public enum BalancingFormulaType {
			Exponential,
			Linear,
			Exponential_StartSector,
			Gen_Exponential,
			Gen_Poly3,
			Gen_Poly2,
			Gen_Linear,
			Gen_Exponential_Legacy,
			StepTable
		}

		[Serializable]
		public class SamplePoint {
			public double X;
			public double Y;
		}

		[Serializable]
		public class ExceptionEntry {
			public int Sector;
			public double Value;
		}

		public BalancingFormulaType FormulaType;

		public double A, B, C;
		public List<SamplePoint> SamplePoints = new List<SamplePoint>();
		public List<double> Coefficients = new List<double>();
		public List<ExceptionEntry> serializedExceptions = new List<ExceptionEntry>();
		[NonSerialized]
		public Dictionary<int, double> exceptions = new Dictionary<int, double>();

		public double CalculateValue(int _input)
		{
			// Closed-form types use input minus one, clamped at 0, so inputs 0 and 1 both give the
			// base value. Example: Exponential with A 10 and B 2 gives 10 at input 1 and 40 at
			// input 3.
			int c = Mathf.Max(0, _input - 1);
			// Exceptions are keyed by the raw input, not by c.
			if (exceptions.ContainsKey(_input)) {
				return exceptions[_input];
			}
			if (FormulaType == BalancingFormulaType.Exponential) {
				return A * System.Math.Pow(B, c);
			} else if (FormulaType == BalancingFormulaType.Linear) {
				return A + B * c;
			} else if (FormulaType == BalancingFormulaType.Exponential_StartSector) {
				// Growth starts only after C steps. Example: A 10, B 2, C 3 gives 10 up to input 4
				// and 40 at input 6.
				return A * System.Math.Pow(B, System.Math.Max(0, c - C));
			} else if (FormulaType == BalancingFormulaType.StepTable) {
				return lookupStepTable(c);
			} else if (FormulaType == BalancingFormulaType.Gen_Exponential) {
				// Gen_ types are evaluated at the raw input, not at c.
				return CalcWithCoefficients(Coefficients.ToArray(), _input);
			} else if (FormulaType == BalancingFormulaType.Gen_Poly3) {
				return CalcWithCoefficients(Coefficients.ToArray(), _input);
			} else if (FormulaType == BalancingFormulaType.Gen_Poly2) {
				return CalcWithCoefficients(Coefficients.ToArray(), _input);
			} else if (FormulaType == BalancingFormulaType.Gen_Linear) {
				return CalcWithCoefficients(Coefficients.ToArray(), _input);
			} else if (FormulaType == BalancingFormulaType.Gen_Exponential_Legacy) {
				return CalcWithCoefficients(Coefficients.ToArray(), _input);
			}
			return 0d;
		}

		/// <summary>
		/// Coefficient 0 is the constant term for every type here; a length that does not match the
		/// type returns 0.
		/// </summary>
		public double CalcWithCoefficients(double[] _coeff, double x)
		{
			if (FormulaType == BalancingFormulaType.Gen_Exponential && _coeff.Length == 3) {
				return _coeff[2] * System.Math.Exp(_coeff[1] * x) + _coeff[0];
			} else if (FormulaType == BalancingFormulaType.Gen_Exponential_Legacy && _coeff.Length == 3) {
				return _coeff[1] * System.Math.Pow(_coeff[2], x) + _coeff[0];
			} else if (FormulaType == BalancingFormulaType.Gen_Poly3 && _coeff.Length == 4) {
				return _coeff[3] * x * x * x + _coeff[2] * x * x + _coeff[1] * x + _coeff[0];
			} else if (FormulaType == BalancingFormulaType.Gen_Poly2 && _coeff.Length == 3) {
				return _coeff[2] * x * x + _coeff[1] * x + _coeff[0];
			} else if (FormulaType == BalancingFormulaType.Gen_Linear && _coeff.Length == 2) {
				return _coeff[1] * x + _coeff[0];	
			}
			return 0d;
		}

		public int GetCoefficientCount()
		{
			if (FormulaType == BalancingFormulaType.Gen_Exponential) {
				return 3;
			} else if (FormulaType == BalancingFormulaType.Gen_Exponential_Legacy) {
				return 3;
			} else if (FormulaType == BalancingFormulaType.Gen_Poly3) {
				return 4;
			} else if (FormulaType == BalancingFormulaType.Gen_Poly2) {
				return 3;
			} else if (FormulaType == BalancingFormulaType.Gen_Linear) {
				return 2;
			}
			return 0;
		}

		/// <summary>
		/// Returns the Y of the sample with the largest X not above _input + 1, which is the
		/// caller's input for inputs of 1 or more. A later point wins a tie, and 0 is returned when
		/// no point qualifies. Example: with points (1,5) and (10,8), input 9 gives 5 and input 10
		/// gives 8.
		/// </summary>
		private double lookupStepTable(int _input)
		{
			double d = -1;
			double val = 0;
			for (int i = 0; i < SamplePoints.Count; ++i) {
				if (SamplePoints[i].X <= _input + 1 && d <= SamplePoints[i].X) {
					val = SamplePoints[i].Y;	
					d = SamplePoints[i].X;
				}
			}
			return val;
		}

		public int GetNextValueChange(int _input)
		{
			// Sorts SamplePoints in place by X, then returns the first X strictly above _input, or
			// _input itself when there is no later step.
			SamplePoints.Sort((SamplePoint _p1, SamplePoint _p2) => { return _p1.X.CompareTo(_p2.X);});
			for (int i = 0; i < SamplePoints.Count; ++i) {
				if (SamplePoints[i].X > _input) {
					return (int)SamplePoints[i].X;
				}
			}
			return _input;
		}
			
		public bool SupportsSamplePoints {
			get {
				// True only for the five Gen_ types.
				return FormulaType != BalancingFormulaType.Exponential && FormulaType != BalancingFormulaType.Exponential_StartSector && FormulaType != BalancingFormulaType.Linear && FormulaType != BalancingFormulaType.StepTable;
			}
		}

		public void OnBeforeSerialize()
		{}

		public void OnAfterDeserialize()
		{
			UpdateExceptionLookup();
		}

		public void UpdateExceptionLookup()
		{
			exceptions.Clear();
			for (int i = 0; i < serializedExceptions.Count; ++i) {
				// The first entry for a sector wins, and later duplicates are ignored.
				if (!exceptions.ContainsKey(serializedExceptions[i].Sector)) {
					exceptions.Add(serializedExceptions[i].Sector, serializedExceptions[i].Value);	
				}
			}
		}
	}
}
