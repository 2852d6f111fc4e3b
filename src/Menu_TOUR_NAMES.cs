/*
 * Builds and runs a menu where each tournament player gets a name field and a dot-skin picker,
 * laid out page by page inside section rects. OpenWindow rebuilds one item and one highlight slot
 * per player and links each slot to the item it holds. RefrasheStates copies the edited names and
 * skins back into the player list. _BackAction reorders the player list to match which item sits
 * in each slot.
 */
using UnityEngine;
using System.Linq;

class Menu_TOUR_NAMES : SubMenu<Menu_TOUR_NAMES> {
   public Split_Item ItemPrefab;
   public Split_Position HiglightPrefab;
   /// <summary>
   /// One rect per screen page of players; GetItemPosition places items inside them.
   /// </summary>
   public RectTransform[] Sections;

   internal TOUR_DATA tour_Data;
   ISubMenu callBackSubMenu;
   /// <summary>
   /// Start empty so the first OpenWindow has nothing to destroy and RefrasheStates loops zero
   /// times.
   /// </summary>
   internal Split_Item[] items = new Split_Item[] { };
   Split_Position[] currentHighlights = new Split_Position[] { };

   void AwakeManual() {
      HiglightPrefab.gameObject.SetActive(false);
      ItemPrefab.gameObject.SetActiveFix(false);
   }

   protected override void RefrasheStates() {
      for (int i = 0; i < items.Length; i++) {
         if (!items[i].wasInit) {
            items[i].skinSelector.SetValue(tour_Data.activePlayerData.PlayersList[i].dotSkin);
            items[i].wasInit = true;
         }

      }
      var stat = StaticField<SessionManager>.get.MenuStates;
      for (int i = 0; i < items.Length; i++) {
         if (items[i].nameInput.input.text != tour_Data.activePlayerData.PlayersList[i].name) {
            // A changed name is passed through CheckPlayerName and then made unique against every
            // current name before it is written back to the field.
            tour_Data.activePlayerData.PlayersList[i].name = StaticField<SessionManager>.get.MenuStates.CheckPlayerName(items[i].nameInput.input.text, i);
            tour_Data.activePlayerData.PlayersList[i].name = tour_Data.activePlayerData.PlayersList[i].name.GetUniqueStringMoreThanOne(tour_Data.activePlayerData.PlayersList.Select(p => p.name).ToArray());
            items[i].nameInput.SetText(tour_Data.activePlayerData.PlayersList[i].name);
         }
         tour_Data.activePlayerData.PlayersList[i].dotSkin = (byte)items[i].skinSelector.Value;
         // FindIndex gives the slot that now holds item i, or -1 if no slot does.
         tour_Data.activePlayerData.PlayersList[i].SibildPos(tour_Data.activePlayerData.PlayersList.Length - 1, System.Array.FindIndex(currentHighlights, h => h.currentItem == items[i]));
      }
      StaticField<SessionManager>.get.MenuStates = stat;
   }
   public override void OpenWindow(ISubMenu callBackSubMenu, ISubMenu callForwardSubMenu, object _allowDrag) {
      this.callBackSubMenu = callBackSubMenu;
      tour_Data = (TOUR_DATA)SendData;
      // Integer division: 8 players with 4 per screen shows 2 sections, and every later section is
      // hidden.
      int SectionsLenth = tour_Data.TotalPlayerCount / tour_Data.ScreenPlayerCount;
      for (int i = 0; i < Sections.Length; i++) {
         Sections[i].gameObject.SetActive(i < SectionsLenth);
      }

      // Instances from an earlier opening are destroyed first, so reopening does not stack
      // duplicates.
      foreach (var item in items) {
         Destroy(item.gameObject);
      }
      foreach (var item in currentHighlights) {
         Destroy(item.gameObject);
      }
      currentHighlights = new Split_Position[tour_Data.TotalPlayerCount];
      for (int i = 0; i < currentHighlights.Length; i++) {
         currentHighlights[i] = Instantiate(HiglightPrefab, HiglightPrefab.transform.position, HiglightPrefab.transform.rotation, HiglightPrefab.transform.parent);
         currentHighlights[i].thisRect.anchoredPosition = GetItemPosition(i);
         // _allowDrag must be a boxed bool or the cast throws; slots are visible only when
         // dragging is allowed.
         currentHighlights[i].gameObject.SetActive((bool)_allowDrag);
         currentHighlights[i].SetRotation(-1);
      }
      items = new Split_Item[tour_Data.TotalPlayerCount];
      for (int i = 0; i < items.Length; i++) {
         items[i] = Instantiate(ItemPrefab, ItemPrefab.transform.position, ItemPrefab.transform.rotation, ItemPrefab.transform.parent);
         items[i].gameObject.SetActive(true);
      }
      for (int i = 0; i < items.Length; i++) {
         items[i].wasInit = true;
         items[i].transform.localScale = ItemPrefab.transform.localScale;
         items[i].nameInput.SetText(tour_Data.activePlayerData.PlayersList[i].name);
         // The skin list is built once per selector; a skin is disabled when it has DisableSprite
         // and the store does not report it as paid.
         if (!items[i].skinSelector.wasInit)
            items[i].skinSelector.Initialize(StaticField<DotsSkinManager>.get.skinData.Select(s => s.sprite).ToArray(), null, StaticField<DotsSkinManager>.get.skinData.Select(s => s.DisableSprite && StaticField<Assets.Online.Store>.get.GetPaid(s.SkinName) != (int)EnumPaid.Paid).ToArray(), StaticField<DotsSkinManager>.get.skinData.Select(s => s.scale).ToArray());
         items[i].skinSelector.SetValue(tour_Data.activePlayerData.PlayersList[i].dotSkin);
         items[i].thisRect.anchoredPosition = GetItemPosition(i);
         // Both arrays hold TotalPlayerCount entries, so slot i starts out holding item i.
         if (currentHighlights.Length != 0) {
            items[i].lastPosition = currentHighlights[i];
            currentHighlights[i].currentItem = items[i];
         }
         items[i].Highlight.SetActiveFix(false);
         // PTRtoGlobal is zero-based, so the label starts at P1.
         items[i].nameInput.PlayerIndex.text = "P" + (tour_Data.activePlayerData.PlayersList[i].PTRtoGlobal + 1);
      }
      for (int i = 0; i < currentHighlights.Length; i++) {
         currentHighlights[i].positions = currentHighlights;
         currentHighlights[i].ActivePlayers = tour_Data.activePlayerData;
         currentHighlights[i].Items = items;
      }
      callBackSubMenu.Pos = SubMenuPos.Left;
      Pos = SubMenuPos.Center;
   }


   /// <summary>
   /// Gives the anchored position of a player's row: the section is index / ScreenPlayerCount, and
   /// the row is measured up from the section's bottom edge.
   /// </summary>
   Vector3 GetItemPosition(int index) {
      int SectionIndex = index / tour_Data.ScreenPlayerCount;
      // Only the height is subtracted, so x stays at the section's x.
      Vector2 low = Sections[SectionIndex].anchoredPosition - new Vector2(0, Sections[SectionIndex].rect.height);
      Vector2 high = Sections[SectionIndex].anchoredPosition;
      index -= SectionIndex * tour_Data.ScreenPlayerCount;

      Vector2 diff = high - low;

      // As fractions of section height h from the bottom: 2 per screen gives 3h/8 and 5h/8, 3
      // gives h/4, h/2 and 3h/4, and 4 gives h/8, 3h/8, 5h/8 and 7h/8; e.g. player 5 with 4 per
      // screen lands in section 1 at 3h/8.
      switch (tour_Data.ScreenPlayerCount) {
         case 2:
            diff = diff / 8f + diff / 4f + diff / 4f * index;
            break;
         case 3:
            diff = diff / 8f + diff / 8f + diff / 4f * index;
            break;
         case 4:
            diff = diff / 8f + diff / 4f * index;
            break;
         default: {
               throw new System.Exception("segment is out of range");
            }
      }
      return diff + low;
   }

   protected override void _BackAction() {
      StaticField<MainManager>.get.EventBraker(this, null);
      var sortData = new ActivePlayersSortData();
      sortData.PlayersList = new ActivePlayers[tour_Data.activePlayerData.PlayersList.Length];
      if (items.Length != 0) {
         for (int i = 0; i < tour_Data.activePlayerData.PlayersList.Length; i++) {
            // Slot i takes the player of whichever item now sits in it; if item 2 was dragged into
            // slot 0, player 2 becomes first.
            sortData.PlayersList[i] = tour_Data.activePlayerData.PlayersList[ArrayUtility.IndexOf(items, currentHighlights[i].currentItem)];
         }
      } else {
         // Without items there is no slot order, so the list is copied unchanged.
         sortData.PlayersList = tour_Data.activePlayerData.PlayersList.ToArray();
      }
      tour_Data.activePlayerData = sortData;
      // Reverses the slide done in OpenWindow.
      Pos = SubMenuPos.Right;
      callBackSubMenu.Pos = SubMenuPos.Center;
   }
}
