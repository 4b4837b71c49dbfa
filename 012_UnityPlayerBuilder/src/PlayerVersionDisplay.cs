/*
 * Shows each variant followed by '-', then the app version, in a UI Text at Start; variants a and
 * b with version 1.2 give "a-b-1.2".
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Unity.PlayerBuilder
{
	public class PlayerVersionDisplay : MonoBehaviour
	{
		public Text uiText;
		public bool	showVariant = true;

		// Use this for initialization
		void Start()
		{
			StringBuilder sb = new StringBuilder();
			if (showVariant == true)
			{
				foreach( string var in PlayerBuildConfig.variants )
				{
					sb.Append(var);
					sb.Append('-');
				}
			}

			sb.Append(PlayerBuildConfig.appVersion);

			if (uiText)
				uiText.text = sb.ToString();
		}
	}
}
