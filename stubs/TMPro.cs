// Stand-in for TextMeshPro (TMPro): a text component that holds its text, with no rendering.
using UnityEngine;

namespace TMPro
{
	public class TextMeshProUGUI : MonoBehaviour
	{
		public string text;
	}
}
