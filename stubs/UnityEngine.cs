// Stand-in for Unity: MonoBehaviour with its test of a live component.
namespace UnityEngine
{
	public class MonoBehaviour
	{
		public static implicit operator bool (MonoBehaviour component) {
			return component != null;
		}
	}
}
