// Own networking layer: Peldaro.MonoBehaviour, the base of the scripts that receive server messages by method name (see PeldaroNetwork).
namespace Peldaro
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
	}
}
