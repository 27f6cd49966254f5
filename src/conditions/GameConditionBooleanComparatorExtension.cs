/*
 * Turns a boolean comparator into a check: isTrue passes the value through, isFalse inverts it,
 * and any other comparator yields false.
 */
using UnityEngine;

namespace aldetor.conditions {
	public static class GameConditionBooleanComparatorExtension {

		public static bool eval( this GameConditionBooleanComparator _type, bool _val ) {

			bool b = true;

			if ( _type == GameConditionBooleanComparator.isTrue ) {
				return _val == b;
			}
			
			else if ( _type == GameConditionBooleanComparator.isFalse ) {
				return _val != b;
			}
			
			
			return false;
		}
	}

}
