// Stand-in for Unity's MonoBehaviour.
namespace UnityEngine
{
	public class MonoBehaviour
	{
		/// <summary>
		/// A plain null check; Unity also gives false for destroyed objects.
		/// </summary>
		public static implicit operator bool (MonoBehaviour component) {
			return component != null;
		}
	}
}
