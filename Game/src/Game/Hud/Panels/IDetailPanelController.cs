/*
 * Declares a controller that maps object types to prefab addresses, then creates, shows and looks
 * up detail panels for given objects, optionally calling back when creating or showing finishes.
 */
using System;

namespace Game.Hud.Panels
{
    public interface IDetailPanelController
    {
        void RegisterPrefab(Type type, string prefabAddress);
        bool ShowDetailPanel<T>(T obj, Action showFinishedCallback = null);
        void CreateDetailPanel<T>(T obj, Action createFinishedCallback = null, bool showAfterCreate = true);
        T GetDetailPanel<T>() where T : DetailPanel;
        T GetDetailPanel<T>(object obj) where T : DetailPanel;
    }
}
