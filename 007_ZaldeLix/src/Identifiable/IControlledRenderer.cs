/*
 * Enableable renderer controller exposing its material and a material collection.
 */
using ZaldeLix.Rendering;

namespace ZaldeLix.Identifiable
{
    public interface IControlledRenderer : IController, IEnableable
	{
        IMaterial Material { get; }
        IMaterialCollection Materials { get; }
	}
}
