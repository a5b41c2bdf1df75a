using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stack of screens; the top one is shown, the covered ones stay active beneath it.
/// </summary>
public class UIManager : MonoBehaviour
{
	/// <summary>
	/// The screen shown first.
	/// </summary>
	public UIState FirstState;

	private List<UIState> m_stack = new List<UIState>();

	/// <summary>
	/// The screen on top.
	/// </summary>
	public UIState CurrentState
	{
		get { return m_stack.Count > 0 ? m_stack[m_stack.Count - 1] : null; }
	}

	protected virtual void Start()
	{
		Push(FirstState);
	}

	/// <summary>
	/// Covers the top screen with the new one.
	/// </summary>
	public void Push(UIState state)
	{
		if(CurrentState != null)
		{
			CurrentState.SetSuppressed(true);
		}
		m_stack.Add(state);
		state.Manager = this;
		state.gameObject.SetActive(true);
		state.SetSuppressed(false);
	}

	/// <summary>
	/// Removes the top screen; the one below is on top again.
	/// </summary>
	public void Pop()
	{
		UIState top = CurrentState;
		if(top == null)
		{
			return;
		}
		m_stack.RemoveAt(m_stack.Count - 1);
		top.gameObject.SetActive(false);
		top.SetSuppressed(true);
		if(CurrentState != null)
		{
			CurrentState.SetSuppressed(false);
		}
	}
}
