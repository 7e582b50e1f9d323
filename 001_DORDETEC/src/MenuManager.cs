/*
 * Runs menus as a stack: entries up to currentMenuIndex are live, with the top one current, and
 * entries above it were popped and keep drawing until Expired. GotoMenu and PopMenu move that
 * index, activate and deactivate menus, and point CameraManager at the topmost live menu's camera.
 * OnGUI crossfades full-screen backgrounds by real time, then draws menu backgrounds and menus,
 * stack before overlays. ManagerHold batches activation notices so only net changes are applied.
 */
using System;
using System.Collections.Generic;
using DORDETEC;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
	private class BackgroundInstance
	{
		public Image Background;
		public float Opacity;
	}

	public Menu StartingMenu;
	public BaseCamera GameCamera;
	public CameraManager CameraManager;
	public GameObject HideWithBackground;
	public UIResources DefaultResources;

	/// <summary>
	/// When set, it receives activation changes in place of the direct Activate and Deactivate
	/// calls; ManagerHold hooks it to batch them.
	/// </summary>
	public Action<Menu, bool> OnMenuStateChange;

	private int currentMenuIndex = -1;
	private List<Menu> activeMenus = new List<Menu>();
	public NavigationDirection LastNavigationDirection = NavigationDirection.Forward;
	public List<Menu> OverlayMenus = new List<Menu>();
	private List<BackgroundInstance> backgrounds = new List<BackgroundInstance>();
	private float backgroundFadeTime;

	public Menu CurrentMenu
	{
		get
		{
			return currentMenuIndex >= 0 ? activeMenus[currentMenuIndex] : null;
		}
	}

	void OnEnable()
	{
	}

	void OnDisable()
	{
		if (CameraManager != null)
		{
			CameraManager.SetCamera(GameCamera);
		}
	}

	void Start()
	{
		backgroundFadeTime = Time.realtimeSinceStartup;
		if (StartingMenu != null)
		{
			GotoMenu(StartingMenu);
		}

		for (int n = 0; n < OverlayMenus.Count; n++)
		{
			OverlayMenus[n].Activate();
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			SendBack();
		}
	}

	void OnGUI()
	{
		Image backgroundImage = CurrentMenu != null ? CurrentMenu.Background : null;
		// Backgrounds fade once a frame, on Repaint, by real time, so they go on while the game is
		// paused.
		var fadeStep = 0f;
		if (Event.current.type == EventType.Repaint)
		{
			fadeStep = (Time.realtimeSinceStartup - backgroundFadeTime) * 5.0f;
			backgroundFadeTime = Time.realtimeSinceStartup;
		}
		for (int n = 0; n < backgrounds.Count; n++)
		{
			var bgInstance = backgrounds[n];

			bool match = bgInstance.Background == backgroundImage;
			// The target is 1 for the current menu's background and 0 for the rest. fadeStep is 5
			// × real seconds since the last Repaint, so 0.1 s gives 0.5, and other events pass 0.
			bgInstance.Opacity = Easing.ConstantRate(bgInstance.Opacity, match ? 1 : 0, fadeStep);
			if (match)
			{
				// Clearing it marks this background as already tracked, so no second instance is
				// added.
				backgroundImage = null;
			}
		}

		if (backgroundImage != null)
		{
			backgrounds.Add(new BackgroundInstance { Background = backgroundImage });
		}

		bool hideBackground = false;


		for (int n = 0; n < backgrounds.Count; n++)
		{
			var bgInstance = backgrounds[n];

			float opacity = Mathf.SmoothStep(0.0f, 1.0f, bgInstance.Opacity);
			using (var alpha = new UIUtility.GUIAlpha(opacity))
			{
				bgInstance.Background.Draw(new Rect(0, 0, ScreenExt.width, ScreenExt.height));
			}

			// Any background whose smoothed opacity reaches 1 switches HideWithBackground off.
			if (opacity >= 1.0f)
			{
				hideBackground = true;
			}
		}

		if (HideWithBackground != null)
		{
			HideWithBackground.SetActive(!hideBackground);
		}

		using (var scaled = ScreenExt.BeginScaledScope())
		{
			DrawMenuBackgrounds(activeMenus);
			DrawMenuBackgrounds(OverlayMenus, false);


			DrawMenus(activeMenus);
			DrawMenus(OverlayMenus, false);
		}
	}

	private void DrawMenuBackgrounds(List<Menu> menus, bool enableRmoval = true)
	{
		for (int n = 0; n < menus.Count; n++)
		{
			menus[n].DrawBackground();

			// Only popped menus above the current index are dropped, once Expired; n-- keeps the
			// loop on the element that slid into the removed slot.
			if (enableRmoval && n > currentMenuIndex && menus[n].Expired)
			{
				menus.RemoveAt(n--);
				continue;
			}
		}
	}

	private void DrawMenus(List<Menu> menus, bool enableRmoval = true)
	{
		for (int n = 0; n < menus.Count; n++)
		{
			menus[n].DrawMenu();

			if (enableRmoval && n > currentMenuIndex && menus[n].Expired)
			{
				menus.RemoveAt(n--);
				continue;
			}
		}
	}

	public void GotoMenu(Menu menu)
	{
		LastNavigationDirection = NavigationDirection.Forward;

		// Remove dialogs
		for (int n = currentMenuIndex + 1; n < activeMenus.Count; n++)
		{
			// Only dialogs among the popped entries are discarded at once; other popped menus stay
			// to finish leaving.
			if (activeMenus[n] is IDialog)
			{
				activeMenus.RemoveAt(n--);
			}
		}

		// Check if it's an old menu
		int existingMenuIndex = activeMenus.IndexOf(menu);
		// An existing entry is moved rather than duplicated. For example, with stack [A,B,C] and C
		// current, GotoMenu(A) removes A, drops the index from 2 to 1, then inserts A after C,
		// giving [B,C,A].
		if (existingMenuIndex >= 0)
		{
			activeMenus.RemoveAt(existingMenuIndex);
			if (existingMenuIndex <= currentMenuIndex)
			{
				currentMenuIndex--;
			}
		}

		if (CurrentMenu != null)
		{
			NotifyMenuActive(CurrentMenu, false);
		}
		activeMenus.Insert(++currentMenuIndex, menu);
		if (CurrentMenu != null)
		{
			NotifyMenuActive(CurrentMenu, true);
		}

		NotifyMenuChanged();
	}

	public void PopMenu(int count = 1)
	{
		LastNavigationDirection = NavigationDirection.Backward;

		// Deactivate is called directly here, so OnMenuStateChange does not see this change.
		if (CurrentMenu != null)
		{
			CurrentMenu.Deactivate();
		}

		// Popped menus stay in activeMenus above the index, so they keep drawing until Expired.
		for (int n = 0; n < count; n++)
		{
			if (CurrentMenu != null)
			{
				CurrentMenu.Removed();
			}
			currentMenuIndex--;
		}

		if (CurrentMenu != null)
		{
			NotifyMenuActive(CurrentMenu, true);
		}

		NotifyMenuChanged();
	}

	public void PopToMenu(Menu menu)
	{
		int idx = activeMenus.IndexOf(menu);
		if (idx >= 0)
		{
			// The count is 0 when menu is already current, which still deactivates and reactivates
			// it.
			PopMenu(currentMenuIndex - idx);
		}
	}

	public T PopToMenu<T>()
		where T : Menu
	{
		int idx = currentMenuIndex;
		// The search goes downward from the current menu, so the nearest matching menu wins.
		for (; idx >= 0; idx--)
		{
			if (activeMenus[idx] is T)
			{
				break;
			}
		}

		if (idx >= 0)
		{
			PopMenu(currentMenuIndex - idx);
		}

		return idx >= 0 ? activeMenus[idx] as T : null;
	}

	private void NotifyMenuChanged()
	{
		BaseCamera camera = null;
		// The topmost live menu with a Camera decides; with none, the camera is left as it is.
		for (int n = currentMenuIndex; n >= 0; n--)
		{
			Menu menu = activeMenus[n];
			if (menu.Camera != null)
			{
				camera = menu.Camera;
				break;
			}
		}

		if (CameraManager != null && camera != null)
		{
			CameraManager.SetCamera(camera);
		}
	}

	private void NotifyMenuActive(Menu menu, bool active)
	{
		if (OnMenuStateChange != null)
		{
			OnMenuStateChange(menu, active);
		}
		else if (active)
		{
			menu.Activate();
		}
		else
		{
			menu.Deactivate();
		}
	}

	/// <summary>
	/// The result comes from position against the index: below is Inactive, at it Active, above it
	/// Removing, and absent Removed.
	/// </summary>
	public MenuStates GetMenuState(Menu menu)
	{
		for (int n = 0; n < activeMenus.Count; n++)
		{
			if (activeMenus[n] == menu)
			{
				if (n < currentMenuIndex)
				{
					return MenuStates.Inactive;
				}
				else if (n == currentMenuIndex)
				{
					return MenuStates.Active;
				}
				else if (n > currentMenuIndex)
				{
					return MenuStates.Removing;
				}
			}
		}

		return MenuStates.Removed;
	}

	public MenuStates GetMenuState<MenuType>()
	{
		for (int n = 0; n < activeMenus.Count; n++)
		{
			if (activeMenus[n] is MenuType)
			{
				if (n < currentMenuIndex)
				{
					return MenuStates.Inactive;
				}
				else if (n == currentMenuIndex)
				{
					return MenuStates.Active;
				}
				else if (n > currentMenuIndex)
				{
					return MenuStates.Removing;
				}
			}
		}

		return MenuStates.Removed;
	}

	public bool IsBeforeDialog(Menu menu)
	{
		int idx = activeMenus.IndexOf(menu);
		if (idx < 0)
		{
			return false;
		}
		else if (idx >= activeMenus.Count - 1)
		{
			return false;
		}
		else
		{
			// The next entry may be live or a popped one that is still leaving.
			return activeMenus[idx + 1] is IDialog;
		}
	}

	public void SendBack()
	{
		// A menu can consume Back through OverrideBack; at the root menu, Back quits the
		// application.
		if (CurrentMenu != null && CurrentMenu.OverrideBack())
		{
			return;
		}

		if (currentMenuIndex > 0)
		{
			PopMenu();
		}
		else
		{
			Application.Quit();
		}
	}

	public ManagerHold Hold()
	{
		return new ManagerHold(this);
	}

	public class ManagerHold : IDisposable
	{
		public readonly MenuManager Manager;
		private List<KeyValuePair<Menu, bool>> changes;

		public ManagerHold(MenuManager manager)
		{
			Manager = manager;
			changes = new List<KeyValuePair<Menu, bool>>();
			Manager.OnMenuStateChange += NotifyStateChange;
		}

		/// <summary>
		/// Unsubscribing first lets the replayed notices reach the menus instead of being recorded
		/// again.
		/// </summary>
		public void Dispose()
		{
			Manager.OnMenuStateChange -= NotifyStateChange;

			int maxLoop = 100;
			// Each pass folds one menu's records into a net count, so deactivate then activate
			// gives 0 and no call; maxLoop caps the passes at 100.
			while (changes.Count > 0 && maxLoop-- > 0)
			{
				var menu = changes[0].Key;
				int count = 0;

				for (int n = 0; n < changes.Count; n++)
				{
					if (changes[n].Key == menu)
					{
						count += changes[n].Value ? 1 : -1;
						changes.RemoveAt(n--);
					}
				}

				if (count != 0)
				{
					if (Mathf.Abs(count) > 1)
					{
						Debug.LogError("Illegal state " + count + " for menu " + menu);
					}
					Debug.Log("Notifying " + menu + " to " + (count > 0 ? "active" : "deactive"));
					Manager.NotifyMenuActive(menu, count > 0);
				}
			}
		}

		private void NotifyStateChange(Menu menu, bool state)
		{
			changes.Add(new KeyValuePair<Menu, bool>(menu, state));
		}
	}
}
