using System;
using System.Collections.Generic;

namespace CalneVio.Services.Tasks.States {
	/// <summary>
	/// Builds a state machine in place and then serves as its own definition; Construct freezes it
	/// and returns this same object.
	/// </summary>
	public class StateMachineBuilder: StateMachineDefinition {

		/// <summary>
		/// Set by Freeze; once true, every mutating method throws InvalidOperationException.
		/// </summary>
		private bool _frozen;
		private readonly List<State> _states;
		private State _initialState;

		public StateMachineBuilder() {
			_states = new List<State>();
		}

		public override State InitialState {
			get {
				return _initialState;
			}
		}

		private bool ContainsState(String name) {

			return TryGetState(name, out var tvalue);
		}

		public override State StateByName(String name) {
			if ( !TryGetState(name, out var value) ) {
				throw new ArgumentOutOfRangeException("name");
			}
			return value;
		}

		/// <summary>
		/// Linear search comparing names ordinally while ignoring case, so "Open" finds a state
		/// added as "OPEN".
		/// </summary>
		private bool TryGetState(String name, out State state) {
			foreach ( var s in _states ) {
				if ( String.Compare(name, s.Name, StringComparison.OrdinalIgnoreCase) == 0 ) {
					state = s;
					return true;
				}
			}
			state = null;
			return false;
		}
		private State ValidateStateExists(String name, String paramName) {
			if ( !TryGetState(name, out var state) ) {
				throw new ArgumentOutOfRangeException(paramName);
			}
			return state;
		}

		public StateMachineDefinition Construct() {
			Freeze();
			return this;
		}

		/// <summary>
		/// Also calls Freeze on each state added so far.
		/// </summary>
		public void Freeze() {
			_frozen = true;
			foreach ( var state in _states ) {
				state.Freeze();
			}
		}
		public void ValidateNotFrozen() {
			if ( _frozen ) {
				throw new InvalidOperationException();
			}
		}
		public void AddState(String name) {
			ValidateNotFrozen();
			// Uses the same case-insensitive match, so adding "a" after "A" throws.
			if ( ContainsState(name) ) {
				throw new ArgumentException(name);
			}
			var state = new State(name);
			_states.Add(state);
			// The first state added becomes initial unless SetInitialState later replaces it.
			if ( _initialState == null ) {
				_initialState = state;
			}
		}
		public void AddTransitionFromTo(String fromName, String toName) {
			ValidateNotFrozen();
			// Both states must already be added; a missing one throws ArgumentOutOfRangeException
			// naming the offending parameter.
			var fromState = ValidateStateExists(fromName, "fromName");
			var toState = ValidateStateExists(toName, "toName");
			fromState.AddTransitionTo(toState);
		}
		public void SetInitialState(String name) {
			ValidateNotFrozen();
			_initialState = ValidateStateExists(name, "name");
		}
	}
}
