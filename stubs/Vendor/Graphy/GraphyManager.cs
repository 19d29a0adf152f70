// Stand-in for Tayx.Graphy.GraphyManager (Graphy performance monitor asset): the monitor component, measuring and drawing nothing.
using UnityEngine;

namespace Tayx.Graphy
{
	public class GraphyManager : MonoBehaviour
	{
	}
}
