// Stand-in for the game engine's UI (UnityEngine.UI): graphics, images, texts, buttons and toggles,
// holding the state that the scripts set and read.
using System.Linq;

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;

		public Material material = new Material();

		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public class RawImage : Graphic
	{
		public Texture texture;

		public Rect uvRect = new Rect(0, 0, 1, 1);
	}

	public class Text : Graphic
	{
		public string text = string.Empty;
	}

	public class Image : Graphic
	{
		public Sprite overrideSprite;
	}

	public struct SpriteState
	{
		public Sprite pressedSprite;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;

		public Image image;

		public SpriteState spriteState;
	}

	public class Button : Selectable
	{
	}

	public class Toggle : Selectable
	{
		private bool m_isOn;

		public ToggleGroup group;

		/// <summary>
		/// Turning a toggle on turns the others of its group off.
		/// </summary>
		public bool isOn
		{
			get { return m_isOn; }
			set
			{
				foreach(Toggle other in Engine.Components<Toggle>(Engine.Objects).Where(t => value && group != null && t.group == group))
				{
					other.m_isOn = false;
				}
				m_isOn = value;
			}
		}
	}

	public class ToggleGroup : Behaviour
	{
	}
}
