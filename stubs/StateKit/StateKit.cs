// Stand-in for Prime31 StateKit: a small state machine over states that share a context object.
using System;
using System.Collections.Generic;

namespace Prime31.StateKit
{
	public abstract class SKState<T>
	{
		protected SKStateMachine<T> _machine;
		protected T _context;

		internal void setMachineAndContext(SKStateMachine<T> machine, T context)
		{
			_machine = machine;
			_context = context;
		}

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
			state.setMachineAndContext(this, _context);
			_states[state.GetType()] = state;
		}

		public void update(float deltaTime)
		{
			currentState.reason();
			currentState.update(deltaTime);
		}

		public R changeState<R>() where R : SKState<T>
		{
			currentState.end();
			previousState = currentState;
			currentState = _states[typeof(R)];
			currentState.begin();
			return (R)currentState;
		}
	}
}
