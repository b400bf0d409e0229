/*
 * Maps between view and view-model types by naming convention: a view's model is its name plus
 * "Model" in NMToolPictureViewModel's namespace, and a model's view is its name without "Model" in
 * WorkView's namespace. Type.GetType with a bare full name searches only the calling assembly and
 * the core library, and returns null on no match.
 */
using System;
using TraceApp.Abstract;
using TraceApp.ViewModels;
using TraceApp.Views;

namespace TraceApp.Utils
{
    public class ViewModelNameResolver : IViewModelNameResolver
    {
        public Type ViewNameFromModel<ModelType>()
        {
            return ViewNameFromModel(typeof(ModelType));
        }

        public Type ModelNameFromView<ViewType>()
        {
            return ModelNameFromView(typeof(ViewType));
        }

        public Type ModelNameFromView(Type type)
        {
            string name = type.Name + "Model";
            return GetTypeFromNamespace<NMToolPictureViewModel>(name);
        }

        public Type ViewNameFromModel(Type type)
        {
            // Replace removes every occurrence of "Model", so WorkViewModel becomes WorkView.
            string name = type.Name.Replace("Model", "");
            return GetTypeFromNamespace<WorkView>(name);
        }

        private Type GetTypeFromNamespace<T>(string typeName)
        {
            return Type.GetType($"{typeof(T).Namespace}.{typeName}");
        }
    }
}
