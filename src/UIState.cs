using UnityEngine;

/// <summary>
/// A screen on a UIManager's stack.
/// </summary>
public class UIState : MonoBehaviour
{
	/// <summary>
	/// The manager that pushed this screen.
	/// </summary>
	public UIManager Manager { get; set; }

	/// <summary>
	/// Called when this screen is on top again.
	/// </summary>
	protected virtual void OnUnsupressed()
	{
	}

	/// <summary>
	/// Called when this screen is covered or removed.
	/// </summary>
	protected virtual void OnSupression()
	{
	}

	/// <summary>
	/// The back button: the manager pops this screen.
	/// </summary>
	public void PopFromStack()
	{
		Manager.Pop();
	}

	/// <summary>
	/// Tells this screen that it is covered (true) or on top again (false).
	/// </summary>
	internal void SetSuppressed(bool suppressed)
	{
		if(suppressed)
		{
			OnSupression();
		}
		else
		{
			OnUnsupressed();
		}
	}
}
