// Stand-in for the SDK namespaces the game names in `using` lines without using anything from them:
// Facebook support, Prime31's REST kit, an in-app-purchase plug-in and a cloud model library. A namespace
// exists only with a type in it, hence one internal placeholder each.
namespace FacebookSupport { internal static class Placeholder { } }
namespace P31RestKit { internal static class Placeholder { } }
namespace com.alnenor.iap { internal static class Placeholder { } }
namespace Com.Knetikcloud.Model { internal static class Placeholder { } }
