/*
 * Resolves a view type from a view-model type and back, given as a generic argument or a Type.
 */
using System;

namespace TraceApp.Utils
{
    public interface IViewModelNameResolver
    {
        Type ViewNameFromModel<ModelType>();
        Type ModelNameFromView<ViewType>();

        Type ModelNameFromView(Type type);
        Type ViewNameFromModel(Type type);
    }
}
