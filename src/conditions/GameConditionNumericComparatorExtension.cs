/*
 * Evaluates a numeric comparator as val1 OP val2 for long, double, float and int operands, with
 * the same branches in each overload so callers keep their native type. Any comparator other than
 * equals, greater, greaterOrEqual, less and lessOrEqual yields false.
 */
using UnityEngine;

namespace aldetor.conditions {
	public static class GameConditionNumericComparatorExtension {

		public static bool eval( this GameConditionNumericComparator _type, long _val1, long _val2 ) {
			
			if ( _type == GameConditionNumericComparator.equals ) {
				return _val1 == _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.greater ) {
				return _val1 > _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.greaterOrEqual ) {
				return _val1 >= _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.less ) {
				return _val1 < _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.lessOrEqual ) {
				return _val1 <= _val2;
			}

			return false;
		}

		/// <summary>
		/// Equality here is exact, so a computed double such as 0.1 + 0.2 does not equal 0.3; the
		/// ordering comparators are the dependable choice for fractional thresholds.
		/// </summary>
		public static bool eval( this GameConditionNumericComparator _type, double _val1, double _val2 ) {
			
			if ( _type == GameConditionNumericComparator.equals ) {
				return _val1 == _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.greater ) {
				return _val1 > _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.greaterOrEqual ) {
				return _val1 >= _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.less ) {
				return _val1 < _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.lessOrEqual ) {
				return _val1 <= _val2;
			}
			
			return false;
		}
		
		/// <summary>
		/// Two int arguments bind to the int overload rather than this one, since an exact match
		/// wins overload resolution.
		/// </summary>
		public static bool eval( this GameConditionNumericComparator _type, float _val1, float _val2 ) {
			
			if ( _type == GameConditionNumericComparator.equals ) {
				return _val1 == _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.greater ) {
				return _val1 > _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.greaterOrEqual ) {
				return _val1 >= _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.less ) {
				return _val1 < _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.lessOrEqual ) {
				return _val1 <= _val2;
			}
		
			return false;
		}

		/// <summary>
		/// Used with int operands by the sector and ship conditions; for example lessOrEqual with
		/// Value 3 passes for current values 0 through 3 and fails for 4.
		/// </summary>
		public static bool eval( this GameConditionNumericComparator _type, int _val1, int _val2 ) {
			
			if ( _type == GameConditionNumericComparator.equals ) {
				return _val1 == _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.greater ) {
				return _val1 > _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.greaterOrEqual ) {
				return _val1 >= _val2;
			}
			
			else if ( _type == GameConditionNumericComparator.less ) {
				return _val1 < _val2;
			}
	
			else if ( _type == GameConditionNumericComparator.lessOrEqual ) {
				return _val1 <= _val2;
			}
			
			return false;
		}
	}
}
