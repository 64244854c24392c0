// Stand-in for Prime31 StateKit: a small state machine over states that share a context object.
using System;
using System.Collections.Generic;

namespace Prime31.StateKit
{
	public abstract class SKState<T>
	{
		protected T _context;

		internal void setContext(T context) { _context = context; }

		// Local change: each state names itself with a number (the owner's state enum).
		public abstract int GetStateEnum();
		public virtual void begin() { }
		public virtual void reason() { }
		public abstract void update(float deltaTime);
		public virtual void end() { }
	}

	public class SKStateMachine<T>
	{
		T _context;
		Dictionary<Type, SKState<T>> _states = new Dictionary<Type, SKState<T>>();

		public SKState<T> currentState { get; private set; }
		public SKState<T> previousState { get; private set; }

		public SKStateMachine(T context, SKState<T> initialState)
		{
			_context = context;
			addState(initialState);
			currentState = initialState;
			currentState.begin();
		}

		public void addState(SKState<T> state)
		{
			state.setContext(_context);
			_states[state.GetType()] = state;
		}

		public R changeState<R>() where R : SKState<T>
		{
			if (currentState.GetType() == typeof(R))
				return currentState as R;
			currentState.end();
			previousState = currentState;
			currentState = _states[typeof(R)];
			currentState.begin();
			return currentState as R;
		}
	}
}
