using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataPlaceholderControl
    {
        private readonly DataPlaceholderControlChild _error;
        private readonly DataPlaceholderControlChild _empty;
        private readonly DataPlaceholderControlChild _loading;
        private bool _isControlReady;

        #region Properties

        #region Error

        #region ErrorPlaceholderTemplate
        /// <summary>
        /// What gets displayed when error state is true.
        /// </summary>
        public static BindableProperty ErrorPlaceholderTemplateProperty = BindableProperty.Create(nameof(ErrorPlaceholderTemplate), typeof(DataTemplate), typeof(DataPlaceholderControl), null, BindingMode.OneWay, null,
            (obj, oldValue, newValue) =>
            {
                // Each template change rebuilds only the matching placeholder, and only once the
                // control is ready.
                DataPlaceholderControl view = (DataPlaceholderControl)obj;
                view.RenderChildByTemplate(view._error);
            }
        );
        /// <summary>
        /// What gets displayed when error state is true.
        /// </summary>
        public DataTemplate ErrorPlaceholderTemplate
        {
            get { return (DataTemplate)GetValue(ErrorPlaceholderTemplateProperty); }
            set { SetValue(ErrorPlaceholderTemplateProperty, value); }
        }
        #endregion

        #region IsErrorState
        /// <summary>
        /// Wheter Error to be displayed - default false.
        /// </summary>
        public static BindableProperty IsErrorStateProperty = BindableProperty.Create(nameof(IsErrorState), typeof(bool), typeof(DataPlaceholderControl), false);
        /// <summary>
        /// Wheter Error to be displayed - default false.
        /// </summary>
        public bool IsErrorState
        {
            get { return (bool)GetValue(IsErrorStateProperty); }
            set { SetValue(IsErrorStateProperty, value); }
        }
        #endregion

        #region ErrorPlaceholder
        /// <summary>
        /// Control to be displayed when error state is true.
        /// </summary>
        public static BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(object), typeof(DataPlaceholderControl));
        /// <summary>
        /// Control to be displayed when error state is true.
        /// </summary>
        public object ErrorPlaceholder
        {
            get { return GetValue(ErrorPlaceholderProperty); }
            set { SetValue(ErrorPlaceholderProperty, value); }
        }
        #endregion

        #endregion

        #region Empty

        #region EmptyPlaceholderTemplate
        /// <summary>
        /// What gets displayed when empty state is true.
        /// </summary>
        public static BindableProperty EmptyPlaceholderTemplateProperty = BindableProperty.Create(nameof(EmptyPlaceholderTemplate), typeof(DataTemplate), typeof(DataPlaceholderControl), null, BindingMode.OneWay, null,
            (obj, oldValue, newValue) =>
            {
                // Each template change rebuilds only the matching placeholder, and only once the
                // control is ready.
                DataPlaceholderControl view = (DataPlaceholderControl)obj;
                view.RenderChildByTemplate(view._empty);
            }
        );
        /// <summary>
        /// What gets displayed when empty state is true.
        /// </summary>
        public DataTemplate EmptyPlaceholderTemplate
        {
            get { return (DataTemplate)GetValue(EmptyPlaceholderTemplateProperty); }
            set { SetValue(EmptyPlaceholderTemplateProperty, value); }
        }
        #endregion

        #region IsEmptyState
        /// <summary>
        /// Wheter Empty to be displayed - default false.
        /// </summary>
        public static BindableProperty IsEmptyStateProperty = BindableProperty.Create(nameof(IsEmptyState), typeof(bool), typeof(DataPlaceholderControl), false);
        /// <summary>
        /// Wheter Empty to be displayed - default false.
        /// </summary>
        public bool IsEmptyState
        {
            get { return (bool)GetValue(IsEmptyStateProperty); }
            set { SetValue(IsEmptyStateProperty, value); }
        }
        #endregion

        #region EmptyPlaceholder
        /// <summary>
        /// Control to be displayed when empty state is true.
        /// </summary>
        public static BindableProperty EmptyPlaceholderProperty = BindableProperty.Create(nameof(EmptyPlaceholder), typeof(object), typeof(DataPlaceholderControl));
        /// <summary>
        /// Control to be displayed when empty state is true.
        /// </summary>
        public object EmptyPlaceholder
        {
            get { return GetValue(EmptyPlaceholderProperty); }
            set { SetValue(EmptyPlaceholderProperty, value); }
        }
        #endregion

        #endregion

        #region Loading

        #region LoadingPlaceholderTemplate
        /// <summary>
        /// What gets displayed when loading state is true.
        /// </summary>
        public static BindableProperty LoadingPlaceholderTemplateProperty = BindableProperty.Create(nameof(LoadingPlaceholderTemplate), typeof(DataTemplate), typeof(DataPlaceholderControl), null, BindingMode.OneWay, null,
            (obj, oldValue, newValue) =>
            {
                // Each template change rebuilds only the matching placeholder, and only once the
                // control is ready.
                DataPlaceholderControl view = (DataPlaceholderControl)obj;
                view.RenderChildByTemplate(view._loading);
            }
        );
        /// <summary>
        /// What gets displayed when loading state is true.
        /// </summary>
        public DataTemplate LoadingPlaceholderTemplate
        {
            get { return (DataTemplate)GetValue(LoadingPlaceholderTemplateProperty); }
            set { SetValue(LoadingPlaceholderTemplateProperty, value); }
        }
        #endregion

        #region IsLoadingState
        /// <summary>
        /// Wheter Loading to be displayed - default false.
        /// </summary>
        public static BindableProperty IsLoadingStateProperty = BindableProperty.Create(nameof(IsLoadingState), typeof(bool), typeof(DataPlaceholderControl), false);
        /// <summary>
        /// Wheter Loading to be displayed - default false.
        /// </summary>
        public bool IsLoadingState
        {
            get { return (bool)GetValue(IsLoadingStateProperty); }
            set { SetValue(IsLoadingStateProperty, value); }
        }
        #endregion

        #region LoadingPlaceholder
        /// <summary>
        /// Control to be displayed when loadigng state is true.
        /// </summary>
        public static BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(object), typeof(DataPlaceholderControl));
        /// <summary>
        /// Control to be displayed when loadigng state is true.
        /// </summary>
        public object LoadingPlaceholder
        {
            get { return GetValue(LoadingPlaceholderProperty); }
            set { SetValue(LoadingPlaceholderProperty, value); }
        }
        #endregion

        #endregion

        /// <summary>
        /// The layout the ExternalRenderingView descendants draw into (ExternalRenderingView's
        /// attached GlobalRenderingTarget, set on this control).
        /// </summary>
        public Layout<View> GlobalRenderingTarget
        {
            get { return ExternalRenderingView.GetGlobalRenderingTarget(this); }
            set { ExternalRenderingView.SetGlobalRenderingTarget(this, value); }
        }

        #endregion

        public DataPlaceholderControl()
        {
            // The three children are created before InitializeComponent, because the template
            // property callbacks fired from XAML read these fields.
            _error = new DataPlaceholderControlChild
            {
                Content = ErrorPlaceholderProperty,
                Template = ErrorPlaceholderTemplateProperty,
                IsVisible = IsErrorStateProperty
            };

            _empty = new DataPlaceholderControlChild
            {
                Content = EmptyPlaceholderProperty,
                Template = EmptyPlaceholderTemplateProperty,
                IsVisible = IsEmptyStateProperty
            };

            _loading = new DataPlaceholderControlChild
            {
                Content = LoadingPlaceholderProperty,
                Template = LoadingPlaceholderTemplateProperty,
                IsVisible = IsLoadingStateProperty
            };

            InitializeComponent();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // This guard makes the full render run only on the first parent assignment. Later
            // reparenting keeps the existing views.
            if (_isControlReady)
                return;

            _isControlReady = true;
            // Template values assigned by XAML during InitializeComponent reach
            // RenderChildByTemplate before this point and are ignored there. This call builds all
            // three placeholders from whatever templates are set by then.
            Initialize();
        }

        private void Initialize()
        {
            // All views share the Grid's default cell, and later children draw above earlier ones.
            // If several states are true at once, loading covers empty and empty covers error. A
            // template changed later is re-added last, so it then sits on top.
            RenderChildByTemplate(_error);
            RenderChildByTemplate(_empty);
            RenderChildByTemplate(_loading);
        }

        /// <summary>
        /// Replaces the view for one placeholder with a fresh one built from its current template.
        /// It does nothing until the control has a parent. When the template is null, the old view
        /// is still removed and nothing takes its place.
        /// </summary>
        private void RenderChildByTemplate(DataPlaceholderControlChild child)
        {
            if (!_isControlReady)
                return;

            if (child.Control != null)
                Children.Remove(child.Control);

            var control = BaseTools.XamarinForms.UI.Controls.TemplateUtility.CreateControlFromTemplate((DataTemplate)GetValue(child.Template));
            if (control != null)
            {
                // Binding visibility to the matching state property makes the placeholder appear
                // and hide with that state. It does this without re-rendering.
                control.SetBinding(IsVisibleProperty, new Binding
                {
                    Path = child.IsVisible.PropertyName,
                    Source = this
                });

                // The template's own bindings resolve against the matching placeholder property,
                // not the page's context. For example, the loading view gets whatever
                // LoadingPlaceholder holds.
                control.SetBinding(BindingContextProperty, new Binding
                {
                    Path = child.Content.PropertyName,
                    Source = this
                });

                child.Control = control;
                Children.Add(control);
            }
        }

        /// <summary>
        /// Links one placeholder's template, content and visibility properties with the view
        /// currently built for it. Control is replaced on each render.
        /// </summary>
        class DataPlaceholderControlChild
        {
            public BindableProperty Template { get; set; }
            public BindableProperty Content { get; set; }
            public BindableProperty IsVisible { get; set; }

            public View Control { get; set; }
        }
    }
}
