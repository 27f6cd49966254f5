/*
 * Compares two strings for exact, case-sensitive equality or inequality, treating null as empty so
 * a null AB group equals an empty StringValue; other comparators give false.
 */
using System;
using UnityEngine;

namespace aldetor.conditions {

	public static class GameConditionStringComparatorExtension {

		public static bool eval( this GameConditionStringComparator _type, string _val1, string _val2 ) {

			if ( _val1 == null ) {
				_val1 = String.Empty;
			}

			if ( _val2 == null ) {
				_val2 = String.Empty;
			}

			if ( _type == GameConditionStringComparator.Equals ) {
				return _val1.Equals( _val2 );
			}
			
			else if ( _type == GameConditionStringComparator.NotEquals ) {
				return !_val1.Equals( _val2 );
			}

			return false;
		}
	}
}
