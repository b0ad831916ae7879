// Stand-in for the Android host of a MAUI app. MauiApplication starts the app as Android's process start
// does (CreateMauiApp, then the IApplication), and MauiAppCompatActivity opens its window. The window and
// every page get a handler that carries a MauiContext and no native view, so navigation completes and
// DisplayAlert reaches Alerts, which the phone's screen sets.
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public abstract class MauiApplication
    {
        /// <summary>
        /// The handle and ownership are ignored here; the real MauiApplication hands them to its
        /// Android Application base.
        /// </summary>
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
        {
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; private set; }

        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        public virtual void OnCreate()
        {
            Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
        }
    }

    public class MauiAppCompatActivity
    {
        public static Func<Page, AlertArguments, Task<bool>> Alerts { get; set; }

        public Window Window { get; private set; }

        public virtual void OnCreate()
        {
            var context = new MauiContext(new ActivityServices(MauiApplication.Current.Services));
            var app = (Application)MauiApplication.Current.Application;
            Window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
            Window.Handler = new StandInHandler(context);
            Attach(Window.Page, context);
            app.DescendantAdded += (s, e) => Attach(e.Element, context);
            ((IWindow)Window).Created();
            ((IWindow)Window).Activated();
        }

        static void Attach(Element element, IMauiContext context)
        {
            if (element is Page page && page.Handler == null)
                page.Handler = new StandInHandler(context);
            foreach (var child in ((IElementController)element).LogicalChildren)
                Attach(child, context);
        }

        sealed class ActivityServices(IServiceProvider services) : IKeyedServiceProvider
        {
            public object GetService(Type serviceType) => services.GetService(serviceType);

            public object GetKeyedService(Type serviceType, object serviceKey) =>
                serviceType == typeof(Func<Page, AlertArguments, Task<bool>>) && "Microsoft.Maui.Controls.DisplayAlert".Equals(serviceKey)
                    ? Alerts
                    : (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

            public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
                GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType}.");
        }

        sealed class StandInHandler(IMauiContext context) : IViewHandler
        {
            public IMauiContext MauiContext { get; private set; } = context;
            public IElement VirtualView { get; private set; }
            IView IViewHandler.VirtualView => VirtualView as IView;
            public object PlatformView { get; } = new object();
            public object ContainerView => null;
            public bool HasContainer { get; set; }

            public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
            public void SetVirtualView(IElement view) => VirtualView = view;
            public void UpdateValue(string property) { }
            public void DisconnectHandler() { }
            /// <summary>
            /// Every view measures as zero here, whereas a real handler measures its native view.
            /// </summary>
            public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
            public void PlatformArrange(Rect frame) { }

            public void Invoke(string command, object args = null)
            {
                // NavigationFinished is called at once with the requested stack, and every other
                // command is ignored. A real handler does the native work first.
                if (args is NavigationRequest request)
                    ((IStackNavigation)VirtualView).NavigationFinished(request.NavigationStack);
            }
        }
    }
}
