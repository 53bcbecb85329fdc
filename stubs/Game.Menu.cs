/*
 * Stand-in for the game's stage selector (the game can't be had here): a menu with one card per
 * loaded stage and a carousel whose Select centres a card and tells the menu, as a click on a card
 * does in the game.
 */
using System.Runtime.CompilerServices;
using Il2CppContent.Scripts.Data_Management.Stages;
using Il2CppContent.UI.Widgets.InfiniteScrollCarousel.Scripts;
using UnityEngine;

namespace Il2CppContent.UI.Widgets.InfiniteScrollCarousel.Scripts
{
    public sealed class CarouselWidget : MonoBehaviour
    {
        public int SelectedIndex { get; private set; }

        /// <summary>Raised with the index of the card that was centred.</summary>
        public event Action<int>? Centered;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Select(int index)
        {
            SelectedIndex = index;
            Centered?.Invoke(index);
        }
    }
}

namespace Il2CppContent.UI.Menus.StageSelector.Scripts
{
    public sealed class StageSelectorMenu : MonoBehaviour
    {
        public sealed class StageModel
        {
            public int ID;
        }

        public CarouselWidget? carouselWidget;
        public Il2CppSystem.Collections.Generic.List<StageModel>? _stageModels;

        public bool IsVisible => gameObject.activeInHierarchy;

        /// <summary>The card the game shows as centred.</summary>
        public int CenteredIndex { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnStageCentered(int index) => CenteredIndex = index;

        /// <summary>Opens the selector with a card for each loaded stage.</summary>
        public static StageSelectorMenu Open()
        {
            var menu = new GameObject("StageSelector").AddComponent<StageSelectorMenu>();
            menu.carouselWidget = new GameObject("Carousel").AddComponent<CarouselWidget>();
            menu.carouselWidget.transform.SetParent(menu.transform);
            menu.carouselWidget.Centered += menu.OnStageCentered;
            menu._stageModels = new();
            var stages = Resources.FindObjectsOfTypeAll<StageSo>();
            for (var i = 0; i < stages.Length; i++) menu._stageModels.Add(new StageModel { ID = stages[i].ID });
            return menu;
        }
    }
}
