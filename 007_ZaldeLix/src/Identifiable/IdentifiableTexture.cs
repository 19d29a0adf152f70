/*
 * Behaviour holding a texture reference; its error check adds "Missing Texture" to the builder
 * when none is assigned.
 */
using ZaldeLix.Utility;
using System.Text;
using UnityEngine;

namespace ZaldeLix.Identifiable
{
	public class IdentifiableTexture : IdentifiableBehaviour
	{
		public Texture texture;

		public override StringBuilder ErrorCheck(StringBuilder builder)
		{
			if (texture == null)
			{
				builder = builder.AddToBuilderFormat("Missing Texture");
			}
			return builder;
		}
	}
}
