/*
 * Generic page base that exposes its view model as T and reports T as the model type.
 */
namespace TraceApp.Abstract
{
    public class TypedContentPageBase<T> : ContentPageBase where T : ViewModelBase
    {
        #region Properties
        public new T Model => (T)base.Model;

        protected override System.Type ModelType => typeof(T);
        #endregion
    }
}
