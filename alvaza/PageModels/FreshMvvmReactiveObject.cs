using ReactiveUI;

namespace alvaza.PageModels
{
    /// <summary>
    /// The ReactiveUI side of BasePageModel, which forwards its IReactiveObject members here.
    /// </summary>
    public class FreshMvvmReactiveObject : ReactiveObject
    {
    }
}
