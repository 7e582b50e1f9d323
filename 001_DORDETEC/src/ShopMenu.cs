/*
 * Draws the in-app shop: a row of product buttons and a horizontally swiping set of cards, one per
 * purchasable. Each card shows the icon, price, title, description and a buy or status area. Each
 * DrawMenu call rebuilds the row list from the store's available purchases, filtered to those
 * referenced in StoreItems. A lazily created UISwipeyPanel tracks which card is targeted. Tapping
 * a row button retargets the swiper, and the targeted button gets an animated frame joining it to
 * the card. A restore button is added when the shopping layer reports that one is required.
 */
using System.Collections.Generic;
using DORDETEC;
using UIUtility;
using UnityEngine;
using Rect = UnityEngine.Rect;

public class ShopMenu : ContentMenu
{
	UISwipeyPanel scroller;

	public override Vector2 Origin { get { return Vector2.Scale(new Vector2(0.9f, 0.5f), ScreenExt.Size); } }

	public UnlocksManager Unlocks;
	public UIStyle TitleFont;
	public UIStyle DescriptionFont;
	public UIStyle AmountFont;
	public UIStyle CostFont;
	public UIStyle NormalFont;
	public UIStyle FrameImage;
	public Texture2D WhiteTexture;

	public Texture2D BuyIcon;
	public Texture2D CrabSpinner;
	public Texture2D RestoreIcon;

	public Store Store;
	public Purchasable[] StoreItems;

	public ShopMenu Show(MenuManager menus)
	{
		menus.GotoMenu(this);
		return this;
	}

	public override void DrawMenu()
	{
		base.DrawMenu();

		Rect rect;
		Rect cardinalRect;
		GetWindowRect(out rect, out cardinalRect);

		bool showRestoreButton = Shopping.IsRestoreFeatureRequired;

		var rows = new List<Purchasable>();
		// Keeps store order but drops purchases not referenced in StoreItems. The reverse linear
		// search ends at -1 when nothing matches.
		for (int i = 0; i < Store.AvailablePurchases.Length; i++)
		{
			var purchasable = Store.AvailablePurchases[i];
			int index = StoreItems.Length - 1;
			for (; index >= 0; --index)
			{
				if (StoreItems[index] == purchasable)
				{
					break;
				}
			}
			if (index >= 0)
			{
				rows.Add(purchasable);
			}

		}

		var separation = cardinalRect.width * 1.2f;
		// The swiper is built only on the first draw, so its separation and item count come from
		// that frame's layout and rows.
		if (scroller == null)
		{
			scroller = new UISwipeyPanel();
			scroller.Separation = separation;
			scroller.ItemCount = rows.Count;
			scroller.SetTarget(0);
		}

		// Lets the swiper handle input over the card rect, passing along whether the menu is
		// active.
		scroller.NotifyEvent(cardinalRect, IsActive);

		// frame buttons
		int index1 = scroller.TargetIndex;

		using (new Group(rect))
		{
			int totalCount = rows.Count;
			if (showRestoreButton)
			{
				// check if there would be enough space for the extra button
				var og = UIResources.GetButtonRect(rect, totalCount, totalCount);
				if (og.xMax > ScreenExt.width)
				{
					totalCount += 1;
				}
			}
			for (int i = 0; i < rows.Count; i++)
			{
				// Only the targeted row gets a nonzero lerp, clamped to 0..1. It fades in that
				// row's frame.
				var lerp = index1 == i ? Mathf.Clamp01(scroller.TargetLerp) : 0f;

				if (index1 == i)
				{
					using (new GUIColor(new Color(0.88f, 0.88f, 0.88f)))
					using (new GUIAlpha(lerp * GetActivationLerp(0.3f, 0.5f)))
					{
						var r = UIResources.GetButtonRect(rect, i, totalCount);
						// The frame's top sits 12 to 70 units above the card rect's bottom edge,
						// growing with activation. Its bottom reaches one unit past the button,
						// joining button and card.
						r = Rect.MinMaxRect(r.xMin, cardinalRect.yMax - Mathf.Lerp(12, 70, GetActivationLerp(0.4f, 0.0f)), r.xMax, r.yMax + 1);

						var results = WithAnimation(r, ContentAnimation, 0.0f);

						while (results.IsVisible)
						{
							UIResources.WindowFrame.Draw(r);
							results.Dispose();
						}
					}
				}

				var row = rows[i];
				// Each row's Button is expected to be a FruitButton; the as-cast yields null for
				// anything else.
				var button = row.Button as FruitButton;

				var name = button.ShortName;

				// Button animations are staggered by 0.15 per index. Tapping a button retargets
				// the swiper to that row.
				if (DrawButton(UIResources.GetButtonRect(rect, i, totalCount), i * 0.15f, button.Icon, name, ButtonAnimation,
					iconPadding: 16))
				{
					scroller.SetTarget(i);
				}
			}

			if (showRestoreButton)
			{
				// The restore button is sized as a single-button slot and placed flush against the
				// right edge of the window rect.
				var width = UIResources.GetButtonRect(rect, 0, 1).width;
				var sectionRect = Rect.MinMaxRect(rect.xMax - width, rect.yMin, rect.xMax, rect.yMax);
				var r = UIResources.GetButtonRect(sectionRect, 0, 1);
				if (DrawButton(r, 0.4f, RestoreIcon, "Restore", ButtonAnimation, iconPadding: 16))
				{
					Shopping.RestorePurchases();
				}
			}
		}


		// Draw window contents
		for (int i = 0; i < scroller.Items.Length; i++)
		{
			var item = scroller.Items[i];
			if (item == null)
			{
				continue;
			}
			// item.Index maps a swiper slot to its row; slots without an item were skipped above.
			var row = rows[item.Index];
			// Each card is shifted horizontally by its slot distance from the scroll offset times
			// the separation. For example, slot 2 at offset 1.5 sits half a separation to the
			// right.
			var offsetFactor = i - scroller.ItemOffset;

			using (var interiorRect = new Group(cardinalRect.Offset(offsetFactor * separation, 0)))
			{
				// Cards lying wholly off screen are not drawn.
				if (!ScreenExt.Bounds.Overlaps(interiorRect))
				{
					continue;
				}
				var results = WithAnimation(interiorRect, ContentAnimation, 0f);
				while (results.IsVisible)
				{
					UIResources.WindowFrame.Draw(interiorRect);

					using (interiorRect)
					{
						DrawWindowContents(interiorRect, row);
					}

					results.Dispose();
				}
			}
		}
	}

	/// <summary>
	/// Lays out one card: a 30% width slice holds the framed icon, amount and price, and an inset
	/// group holds the title, description and a 130-unit bottom area.
	/// </summary>
	void DrawWindowContents(Rect rect, Purchasable purchasable)
	{
		var button = purchasable.Button as FruitButton;
		using (var group = new Group(rect))
		{
			using (var sliceGroup = group.WidthSlice(0.3f, true).Inset(0f, 20, 20, 0f))
			{
				// The image block is the slice width plus 64 tall, capped at 70% of the slice
				// height.
				float height = sliceGroup.width + 64;
				using (var heightSlice = sliceGroup.HeightSlice(Mathf.Min(height, sliceGroup.height * 0.7f)))
				using (var imageGroup = heightSlice.Anchor(new Vector2(180, 256)))
				{
					FrameImage.Draw(imageGroup);
					// draw some text on image
					var imageRect = imageGroup.HeightSlice(0.7f).Anchor(button.Icon.Size(), new Vector2(0.5f, 0.5f), UIScale.Uniform);
					GUI.DrawTexture(imageRect, button.Icon);
					using (new SkinAlignment(AmountFont.Style, TextAnchor.MiddleCenter))
					{
						// Shows the fruit amount, or the short name when the amount is zero.
						var amountText = button.FruitAmount != 0 ? button.FruitAmount.ToString() : button.ShortName;
						AmountFont.Draw(imageGroup.Clone(), amountText);
					}
				}
				using (var priceGroup = sliceGroup.Clone())
				{
					using (new SkinAlignment(CostFont.Style, TextAnchor.MiddleCenter))
					{
						// Owned items show a disabled OWNED label. Otherwise the localized price
						// shows only once a product is known.
						if (purchasable.IsOwnedOrInOwnedBundle)
						{
							UIResources.FramedButton(priceGroup.VCenter(AmountFont.LineHeight), null, "OWNED", AmountFont,
								enabled: false);
						}
						else if (purchasable.Product != null)
						{
							CostFont.Draw(priceGroup, purchasable.Product.LocalizedCost);
						}
					}
				}
			}

			using (var leftGroup = group.Clone().Inset(30, 20, 0, 10))
			{
				using (var titleGroup = leftGroup.HeightSlice(TitleFont.LineHeight))
				{
					var name = button.Name;
					// A non-empty store-provided name or description overrides the button's own
					// text.
					if (purchasable.Product != null && !string.IsNullOrEmpty(purchasable.Product.Name))
					{
						name = purchasable.Product.Name;
					}
					TitleFont.Draw(titleGroup, name.ToUpperInvariant());
				}
				using (var descriptionGroup = leftGroup.HeightSlice(DescriptionFont.LineHeight))
				{
					var description = button.Description;
					if (purchasable.Product != null && !string.IsNullOrEmpty(purchasable.Product.description))
					{
						description = purchasable.Product.description;
					}
					DescriptionFont.Draw(descriptionGroup, description);
				}

				using (new SkinAlignment(NormalFont.Style, TextAnchor.LowerLeft))
				using (var leftBottomGroup = leftGroup.HeightSlice(130, true))
				{
					// States are checked in order: owned, store loading (text plus spinner), store
					// not loaded, then a buy button only if the purchasable is ready.
					if (purchasable.IsOwnedOrInOwnedBundle)
					{
						NormalFont.Draw(leftBottomGroup, "Item purchased!");
					}
					else if (DORDETEC.Shopping.LoadState == DORDETEC.LoadStates.Loading)
					{

						using (leftBottomGroup.HeightSlice(NormalFont.LineHeight, true))
						{
							NormalFont.Draw(leftBottomGroup, "Loading the store ...");
						}

						using (var loadRect = leftBottomGroup.Clone().Anchor(CrabSpinner.Size(), new Vector2(0.1f, 0.5f)))
						using (new GUIRotate(loadRect.center, Easing.PowerInOut(0f, 360f, 5f, Time.time / 2f % 1f)))
						{
							GUI.DrawTexture(loadRect, CrabSpinner);
						}
					}
					else if (DORDETEC.Shopping.LoadState == DORDETEC.LoadStates.NotLoaded)
					{
						NormalFont.Draw(leftBottomGroup, "Can't connect to store");
					}
					else if (purchasable.IsReady)
					{
						using (new SkinAlignment(NormalFont.Style, TextAnchor.MiddleLeft))
						using (var orangeGroup = leftBottomGroup.HeightSlice(35, true))
						{
							using (new GUIScale(new Vector2(orangeGroup.xMin, orangeGroup.center.y), 0.8f))
							{
								NormalFont.Draw(orangeGroup, "this purchase will remove all ads!");
							}
						}

						var buyButtonSize = BuyIcon.Size();
						buyButtonSize = new Vector2(256, 128);
						using (var buyButtonRect = leftBottomGroup.Clone().Anchor(buyButtonSize, new Vector2(0, 1)))
						{
							if (UIResources.DrawButton(buyButtonRect, BuyIcon, 0.0f))
							{
								// Only starts the purchase; the owned state above is read from the
								// purchasable again on later draws.
								Store.Purchase(purchasable);
							}
						}
					}
				}
			}
		}

	}
}
