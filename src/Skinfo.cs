/*
 * When enabled, recolours every Text under this object's parent to TextColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class Skinfo : MonoBehaviour
{
	public Color TextColor = Color.white;

	void OnEnable()
	{
		Text[] texts = transform.parent.GetComponentsInChildren<Text>();
		foreach(Text t in texts)
		{
			t.color = TextColor;
		}
	}
}
