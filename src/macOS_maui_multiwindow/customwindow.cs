/*
 * Supplies a scene delegate whose lifecycle overrides forward unchanged to the MAUI base delegate,
 * and a helper that reads the connected scenes set only when it is non-empty.
 */
using Foundation;
using UIKit;
using Microsoft.Maui;

namespace macOS_maui_multiwindow
{
    /// <summary>
    /// Register exposes this class to the Objective-C runtime under the name SceneDelegate, so it
    /// can be looked up by that name.
    /// </summary>
    [Register("SceneDelegate")]
    public class SceneDelegate : MauiUISceneDelegate
    {
        public override void DidDisconnect(UIScene scene)
             => base.DidDisconnect(scene);

        public override void WillEnterForeground(UIScene scene)
             => base.WillEnterForeground(scene);

        public override void DidEnterBackground(UIScene scene)
            => base.DidEnterBackground(scene);

        public override void WillConnect(UIScene scene, UISceneSession session, UISceneConnectionOptions connectionOptions)
            => base.WillConnect(scene, session, connectionOptions);
    }
    public static class customwindow
    {
        public static void custom()
        {
            if (UIApplication.SharedApplication.ConnectedScenes.Count > 0)
            {
                NSSet<UIScene> scenes = UIApplication.SharedApplication.ConnectedScenes;
            }
        }
    }
}
