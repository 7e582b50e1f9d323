/*
 * Runs the animal selection menu: a horizontal strip of animal cards, plus a swipeable detail page
 * for each animal with its icon, description, an unlock or select button, and a grid of upgrade
 * columns. DrawMenu runs on every GUI pass. On the first pass it creates the swipe panel, aimed at
 * the game's current start animal, and the strip scroller. It then handles arrow and Enter keys,
 * keeps the strip scrolled to follow the panel, and draws cards and pages. Clicks go to
 * ChooseAnimal, which tries unlocks through UnlocksManager and sets the game's start hero.
 * Per-page state lives in AnimalSelectItem tags that DrawMenu creates lazily and LateUpdate
 * animates.
 */
using System;
using UnityEngine;

public class AnimalSelectListMenu : ContentMenu
{
	/// <summary>
	/// Fraction of the info column width used for the icon and title block. Upgrade descriptions
	/// are also drawn scaled by this factor.
	/// </summary>
	public const float CardHScale = 0.8f;
	/// <summary>
	/// Number of strip cards across the width. The first card rect is 1/8 of the anchored strip,
	/// and the maximum scroll is the animal count minus 8.
	/// </summary>
	public const int VisibleCards = 8;
	/// <summary>
	/// Reference size anchored into the menu rect. Its height also sets how far the card in/out
	/// animations pan.
	/// </summary>
	public static readonly Vector2 CardSize = new Vector2(1280f, 200f);

	/// <summary>
	/// Both are null until the first DrawMenu call creates them; scroller drives the card strip and
	/// swipeyPanel drives the detail pages.
	/// </summary>
	private UIScrollable scroller;
	private UISwipeyPanel<AnimalSelectItem> swipeyPanel;

	public GameManager Game;           // dependency (Component)
	public UnlocksManager UnlocksManager; // dependency (Component)

	public UnlockAnimal[] Animals => UnlocksManager.Animals;

	private Vector3 origCameraPosition;
	private Quaternion origCameraRotation;

	public Texture2D FruitIcon;
	public Texture2D SelectedIcon;
	public Texture2D UnselectedIcon;
	public Texture2D PadlockImage;
	public UIStyle AnimalTitleStyle;
	public UIStyle UpgradeTitleStyle;
	public UIStyle DescriptionStyle;
	public UIStyle CostStyle;
	public UIStyle ConfirmStyle;
	public UIStyle IconFrame;
	public Texture2D PlusIcon;
	public Texture2D StarImage;
	public Material IconLockedMaterial;

	private StackedAnimation cardInAnimation;
	private StackedAnimation cardOutAnimation;
	/// <summary>
	/// Cards play the in-animation while the menu is active and the out-animation otherwise.
	/// </summary>
	public StackedAnimation CardAnimation => IsActive ? cardInAnimation : cardOutAnimation;
	public ConfirmationButtons ConfirmationButtons;
	public SoundGenerator UpgradePointAssignedSound;
	public SoundGenerator MaxedSound;
	public SoundGenerator LevelUpSound;
	public SoundGenerator AnimalUnlockedSound;
	public SoundGenerator AnimalSelectedSound;
	public SoundGenerator InvalidSound;

	/// <summary>
	/// Top-centre of the screen bounds.
	/// </summary>
	public override Vector2 Origin => new Vector2(RectEx.LerpX(ScreenExt.Bounds, 0.5f), RectEx.LerpY(ScreenExt.Bounds, 1));

	protected override void Awake()
	{
		// In-animation: pans from one card height below to rest, eased on squared time with
		// BackEase; scales from half width to full around the top-centre pivot; fades from 0 to 1.
		cardInAnimation = new PanAnimation(new Vector2(0, CardSize.y), new Vector2(0, 0))
			{
				EasingFunction = (value) => Easing.BackEase(0f, 1f, 0.2f, value * value)
			}
			+ new ScaleAroundPivotAnimation(new Vector2(0.5f, 1f), new Vector2(1, 1), new Vector2(0.5f, 1))
			{
				EasingFunction = (value) => Easing.PowerOut(0f, 1f, 2f, value)
			}
			+ new AlphaAnimation(0f, 1f);
		cardInAnimation.SetChildDurations(0.5f, 0.3f);
		cardInAnimation.Delay = 0.1f;

		// Out-animation: pans down half a card height, scales 1 to 1.5 around the centre with its
		// own fixed 0.6 duration and Inverse set, and fades out.
		cardOutAnimation = new PanAnimation(new Vector2(0, 0), new Vector2(0, CardSize.y / 2))
			{
				EasingFunction = (value) => Easing.PowerIn(0f, 1f, 3f, value)
			}
			+ new ScaleAroundPivotAnimation(new Vector2(1f, 1f), new Vector2(1.5f, 1.5f), new Vector2(0.5f, 0.5f))
			{
				EasingFunction = (value) => Easing.PowerOut(0f, 1f, 2f, value),
				Inverse = true,
				Duration = 0.6f
			}
			+ new AlphaAnimation(1f, 0f);
		cardOutAnimation.SetChildDurations(0.2f, 0.2f);

		origCameraPosition = Camera.transform.position;
		origCameraRotation = Camera.transform.rotation;

		if (IconLockedMaterial != null)
		{
			// Creating a new Material copies the asset, so the SetColor/SetFloat calls in
			// DrawUnlockIcon change only this copy.
			IconLockedMaterial = new Material(IconLockedMaterial);
		}

		base.Awake();
	}

	UnlockAnimal GetAtIndex(int index)
	{
		// Adding 100 lengths before the modulo keeps negative indices non-negative. For example,
		// with 5 animals, index -1 becomes 499 % 5 = 4.
		return Animals[(index + Animals.Length * 100) % Animals.Length];
	}

	public override void Activate()
	{
		base.Activate();
	}

	public override void Deactivate()
	{
		// The hero object is re-enabled only when leaving the menu by navigating backward.
		if (Manager.LastNavigationDirection == NavigationDirection.Backward)
		{
			Game.Hero.gameObject.SetActive(true);
		}

		base.Deactivate();
	}

	/// <summary>
	/// Each upgrade's Interpolation moves toward 20 if positive and toward 0 otherwise, at 3 units
	/// per second. Once it reaches 10, Toggle(false) is called. For example, starting from 1, that
	/// takes 3 seconds. DrawMenu uses Clamp01(|Interpolation|), so the confirm state is fully shown
	/// from 1 upward.
	/// </summary>
	public void LateUpdate()
	{
		if (swipeyPanel != null)
		{
			for (int i = 0; i < swipeyPanel.Items.Length; ++i)
			{
				var item = swipeyPanel.Items[i];
				if (item == null)
				{
					continue;
				}

				var selectItem = item.Tag;
				for (int u = 0; u < selectItem.Upgrades.Length; ++u)
				{
					selectItem.Upgrades[u].Interpolation = Mathf.MoveTowards(selectItem.Upgrades[u].Interpolation, selectItem.Upgrades[u].Interpolation > 0 ? 20 : 0, Time.deltaTime * 3f);
					if (selectItem.Upgrades[u].Interpolation >= 10f)
					{
						selectItem.Upgrades[u].Toggle(false);
					}
				}
			}
		}
	}

	private AnimalSelectItem CreateSelectItem(int animId)
	{
		var animal = Animals[animId];

		// Upgrades is sized from UpgradeLevels, while DrawMenu indexes it by upgrade-path index.
		return new AnimalSelectItem
		{
			Upgrades = new AnimalSelectItem.UpgradeItem[animal.UpgradeLevels.Length]
		};
	}

	public override void DrawMenu()
	{
		base.DrawMenu();

		Rect menuRect, menuClientRect;
		GetWindowRect(out menuRect, out menuClientRect);

		var animals = Animals;
		var rect = UIUtility.UIUtility.Anchor(menuRect, CardSize, UIScale.UniformOrNone, new Vector2(0.5f, 0.5f));
		var firstCardRect = rect.MinMaxNormalised(0f, 0f, 1f / VisibleCards, 1f);
		// This goes negative when there are fewer than 8 animals.
		var maxScroll = animals.Length - VisibleCards;

		if (swipeyPanel == null)
		{
			swipeyPanel = new UISwipeyPanel<AnimalSelectItem>
			{
				ItemCount = animals.Length,
				Separation = menuClientRect.width * 1.2f,
			};
			swipeyPanel.SetTarget(GetSelectedAnimalId());
		}

		if (scroller == null)
		{
			scroller = new UIScrollable
			{
				Separation = firstCardRect.width,
				IsRounded = false,
			};
			// Maps the panel target proportionally onto the strip: target 0 gives scroll 0 and the
			// last animal gives maxScroll.
			scroller.TargetScrollN = scroller.ScrollN =
				maxScroll * swipeyPanel.TargetIndex / (animals.Length - 1);
		}

		if (Event.current.type == EventType.KeyDown)
		{
			// Keyboard control
			int kDir = (Event.current.keyCode == KeyCode.LeftArrow) ? -1
				: ((Event.current.keyCode == KeyCode.RightArrow) ? 1 : 0);
			if (kDir != 0)
			{
				// Arrow keys move the target one page, clamped to the first and last item.
				swipeyPanel.SetTarget(Mathf.Clamp(swipeyPanel.TargetIndex + kDir,
					0, swipeyPanel.ItemCount - 1));
			}
			if (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter)
			{
				// tryUnlock is false, so Enter on a locked animal changes nothing.
				ChooseAnimal(Animals[Mathf.RoundToInt(swipeyPanel.TargetIndex)], false);
			}
		}

		// The state is captured before NotifyEvent so the frame on which swiping stops still runs
		// the follow step once.
		var scrollingBefore = swipeyPanel.IsScrolling;
		swipeyPanel.NotifyEvent(menuClientRect, IsActive);
		scroller.NotifyEvent(menuRect, maxScroll, IsActive);

		if (swipeyPanel.IsScrolling || scrollingBefore)
		{
			// Keeps the panel's smooth index inside the visible window [ScrollN, ScrollN+7]. For
			// example, with ScrollN 3 and index 12, 12-8+1 = 5 > 3, so the strip zooms to 5 and
			// card 12 becomes the last visible card.
			var scrollTarget = swipeyPanel.SmoothIndex;
			if (scrollTarget < scroller.ScrollN)
			{
				scroller.ZoomTo(scrollTarget);
			}
			else if (scrollTarget - VisibleCards + 1 > scroller.ScrollN)
			{
				scroller.ZoomTo(scrollTarget - VisibleCards + 1);
			}
		}

		var selectedIndex = swipeyPanel.TargetIndex;
		for (int i = 0; i < animals.Length; i++)
		{
			var animal = GetAtIndex(i);
			var cardRect = GetCardRect(firstCardRect, i);
			// Cards entirely off screen are skipped.
			if (cardRect.xMin >= ScreenExt.width || cardRect.xMax <= 0f)
			{
				continue;
			}

			var clicked = false;
			// The animation value is staggered per card: 0.2 plus 0.1 per card past the scroll
			// position, clamped to 0..1. Card 3 at scroll 0 gets 0.5.
			var anim = WithAnimation(cardRect, CardAnimation, Mathf.Clamp01(0.2f + ((i - scroller.ScrollN) * 0.1f)));
			// Drawing happens inside the animation scope while it reports visible, and Dispose
			// ends each pass.
			while (anim.IsVisible)
			{
				// Only the targeted card gets the highlight lerp.
				var animLerp = selectedIndex == i ? Mathf.Clamp01(swipeyPanel.TargetLerp) : 0f;
				clicked |= UIResources.DrawButton(cardRect, animal.Icon, animal.name, 0f, true, animLerp);

				if (!animal.Unlocked && PadlockImage != null)
				{
					GUI.DrawTexture(UIUtility.UIUtility.Anchor(
							RectEx.MinMaxNormalised(cardRect, 0.4f, -0.1f, 1f, 0.5f),
							UnityHelper.Size(PadlockImage),
							UIScale.UniformOrNone,
							new Vector2(0.5f, 0.5f)),
						PadlockImage);
				}

				anim.Dispose();
			}

			if (IsActive)
			{
				// While inactive, clicks do not retarget the panel.
				if (clicked || UIControl.IsClicked(cardRect))
				{
					swipeyPanel.SetTarget(i);
				}
			}
		}

		var selectedAnimal = Game.GetSelectedStartAnimal();

		for (int i = 0; i < swipeyPanel.Items.Length; ++i)
		{
			var item = swipeyPanel.Items[i];
			if (item == null)
			{
				continue;
			}
			if (item.Tag == null)
			{
				// Tags are created the first time an item is drawn.
				item.Tag = CreateSelectItem(item.Index);
			}
			var selectItem = item.Tag;

			// itemOffset is this page's distance from the panel's current position. Pages a full
			// page or more away are skipped; nearer ones fade with distance and shift by
			// Separation × offset.
			var itemOffset = i - swipeyPanel.ItemOffset;
			var animal = animals[item.Index];
			if (Mathf.Abs(itemOffset) >= 0.99f)
			{
				continue;
			}
			using (new UIUtility.GUIAlpha(1f - Mathf.Abs(itemOffset)))
			using (var currentAnimalRect = new UIUtility.Group(RectEx.Offset(menuClientRect, swipeyPanel.Separation * itemOffset, 0)))
			{
				var windowFrameAnim = WithAnimation(currentAnimalRect, ContentAnimation);
				while (windowFrameAnim.IsVisible)
				{
					UIResources.WindowFrame.Draw(currentAnimalRect);

					// The left third holds the animal info. HeightSlice and WidthSlice take space
					// from the group in turn, so the later slices follow one another.
					using (var animalRect = currentAnimalRect.WidthSlice(0.33f).Inset(10f, 20f, 0f, 20f))
					{
						if (animalRect.xMax > 0 && animalRect.xMin < ScreenExt.width)
						{

							var icon = animal.Icon;

							var cardWidth = animalRect.width * CardHScale;
							var descriptionHeight = DescriptionStyle.CalcHeight(animal.Description, animalRect.width);
							// Title line, plus a square icon of cardWidth, plus the description,
							// plus 40 padding. This total vertically centres the block.
							var animalRectHeight = AnimalTitleStyle.LineHeight + cardWidth + descriptionHeight + 40f;

							using (var animalRectCentered = animalRect.VCenter(animalRectHeight, 0.5f))
							{

								using (var nameRect = animalRectCentered.HeightSlice(AnimalTitleStyle.LineHeight).HCenter(cardWidth * 0.9f))
								{
									AnimalTitleStyle.Draw(nameRect, animal.name);
								}

								var bobbleScale = GetBobbleScale(selectItem.BobbleTimer);

								using (var iconRect = animalRectCentered.HeightSlice(cardWidth).Anchor(UnityHelper.Size(icon)))
								using (new UIUtility.GUIScale(iconRect.center, bobbleScale))
								{
									IconFrame.Draw(iconRect);
									DrawUnlockIcon(iconRect, icon, animal.Unlocked ? 1 : 0);
								}

								using (new UIUtility.SkinAlignment(DescriptionStyle.Style, TextAnchor.MiddleCenter))
								using (var descriptionRect = animalRectCentered.HeightSlice(descriptionHeight))
								{
									DescriptionStyle.Draw(descriptionRect, animal.Description);
								}

								using (var selectionRect = animalRectCentered.HeightSlice(32f))
								{
									var clicked = false;

									// Locked and purchasable shows a Buy price, or Unavailable
									// when there is no product. Locked with unlimited fruit shows
									// UNLOCK. Other locked animals show a fruit-cost button.
									// Unlocked animals show SELECTED or SELECT.
									if (!animal.Unlocked)
									{
										if (animal.Purchasable != null)
										{
											var product = animal.Purchasable.Product;
											if (product == null)
											{
												clicked = FramedButton(selectionRect, null, "Unavailable", false);
											}
											else
											{
												clicked = FramedButton(selectionRect, null, "Buy " + product.LocalizedCost, true);
											}
										}
										else if (!animal.Unlocked && UnlocksManager.HasUnlimitedFruit)
										{
											clicked = FramedButton(selectionRect, null, " UNLOCK ", true);
										}
										else
										{
											clicked = UpgradeButton(selectionRect, animal.Cost, 0f);
										}
									}
									else
									{
										var isCurrent = (selectedAnimal == animal);
										clicked = FramedButton(selectionRect, isCurrent ? SelectedIcon : UnselectedIcon,
											isCurrent ? "SELECTED" : " SELECT ", true);
									}
									// A click anywhere in the centred info block also counts.
									clicked |= IsActive && UIControl.IsClicked(animalRectCentered);

									if (clicked)
									{
										// Unlocked animals are selected at once. Locked ones go
										// through ChooseAnimal's unlock attempt.
										if (animal.Unlocked)
										{
											ChooseAnimal(animal, false);

											AnimalSelectedSound.Play();
										}
										else
										{
											ChooseAnimal(animal, true);
										}
									}
								}
							}
						}
					}

					// Takes the top fifth of the page height before the upgrade grid is laid out.
					using (var archetypesRect = currentAnimalRect.HeightSlice(0.2f))
					{
					}

					var archetypes = animal.Archetype.UpgradePaths;

					using (var colsRect = currentAnimalRect.Clone())
					using (var grid = colsRect.Grid(Mathf.Max(3, archetypes.Length), 1))
					{
						var gameUnlocksManager = Game.UnlocksManager;

						for (int u = 0; u < archetypes.Length; ++u)
						{
							var archetype = archetypes[u];

							var selectItemUpgrade = selectItem.Upgrades[u];

							var maxed = animal.IsUpgradeMaxed(u);
							// Maxed upgrades cost 0. The UpgradeButton call below shows cost 0 as
							// PURCHASED.
							var upgradeCost = maxed ? 0 : animal.GetUpgradeCost(u);
							var upgLerp = Easing.PowerInOut(0f, 1f, 4f, Mathf.Clamp01(Mathf.Abs(selectItemUpgrade.Interpolation)));

							using (var cell = grid.Cell())
							{
								// Off-screen cells are skipped. continue still disposes the cell.
								if (cell.xMax <= 0 || cell.xMin >= ScreenExt.width)
								{
									continue;
								}

								using (var titleCell = cell.HeightSlice(UpgradeTitleStyle.LineHeight))
								{
									using (new UIUtility.SkinAlignment(UpgradeTitleStyle.Style, TextAnchor.LowerCenter))
									{
										UpgradeTitleStyle.Draw(titleCell, archetype.DisplayName);
									}
								}

								if (archetype.Icon != null)
								{
									var iconSize = cell.width * 0.7f;

									using (var imageRect = cell.HeightSlice(iconSize).HCenter(iconSize))
									{
										var iconScale = GetBobbleScale(selectItemUpgrade.BobbleTimer);
										using (new UIUtility.GUIScale(imageRect.center, iconScale))
										{
											IconFrame.Draw(imageRect);
											DrawUnlockIcon(imageRect, archetype.Icon, animal.UpgradeLevels[u] > 0 ? 1 : 0);
										}
									}
								}

								// Text is measured at width/0.8, drawn into a rect enlarged by
								// 1.25, then scaled by 0.8. A 200-wide cell is measured at 250 and
								// ends up 200 wide on screen.
								var lineHeight = DescriptionStyle.CalcHeight(archetype.Description, cell.width / CardHScale);

								using (var headerRect = cell.HeightSlice(lineHeight * CardHScale))
								using (new UIUtility.SkinAlignment(DescriptionStyle.Style, TextAnchor.MiddleCenter))
								using (new UIUtility.GUIScale(headerRect.center, CardHScale))
								{
									DescriptionStyle.Draw(headerRect.Bounds.ScaleAroundAnchor(1.25f), archetype.Description);
								}

								if (animal.Unlocked)
								{
									using (var stars = cell.HeightSlice(24f).HCenter(100f))
									{
										DrawStars(stars.Inset(-4f), 5f, animal.UpgradeLevels[u], archetype.MaxLevel);
									}

									cell.HeightSlice(5f);

									using (var selectionRect = cell.HeightSlice(32f))
									{
										var clicked = false;

										// With unlimited fruit, a plain UPGRADE button is shown,
										// disabled when maxed. Otherwise the fruit-cost button
										// with the confirm capsule is shown.
										if (UnlocksManager.HasUnlimitedFruit)
										{
											clicked = FramedButton(selectionRect, null, "UPGRADE", !maxed);
										}
										else
										{
											clicked = UpgradeButton(selectionRect, upgradeCost, upgLerp);
										}

										clicked |= IsActive && UIControl.IsClicked(cell);

										if (clicked)
										{
											// A maxed upgrade bobbles and plays the maxed sound.
											// If fruit is limited, an unaffordable upgrade plays
											// the invalid sound and shows the too-poor dialog;
											// otherwise ToggleUpgrade's result decides. With
											// unlimited fruit, the click passes straight through.
											if (maxed)
											{
												clicked = false;
												selectItem.Upgrades[u].Bobble();
												MaxedSound.Play();
											}
											else if (!UnlocksManager.HasUnlimitedFruit)
											{
												if (!gameUnlocksManager.CanAfford(upgradeCost))
												{
													InvalidSound.Play();
													gameUnlocksManager.ShowTooPoorDialog(archetype.DisplayName, upgradeCost);
													clicked = false;
												}
												else
												{
													clicked = selectItem.ToggleUpgrade(u);
												}
											}
										}

										// The level-up happens only when Spend succeeds. The
										// sound's third argument is level/6, so level 3 gives 0.5.
										if (clicked && Game.UnlocksManager.Spend(upgradeCost))
										{
											selectItem.Upgrades[u].Bobble();
											animal.LevelUpUpgrade(u);
											UpgradePointAssignedSound.Play(null, 1f, animal.UpgradeLevels[u] / 6f);
											NotifyAnimalUpgraded(animal);
										}
									}
								}
							}
						}
					}

					windowFrameAnim.Dispose();
				}
			}
		}
	}

	float GetBobbleScale(float time)
	{
		if (time >= 0f && time < 2f)
		{
			// Damped sine: 50 rad/s oscillation whose 0.2 amplitude is multiplied by 0.00004 per
			// second. At t=0 the scale is 1; at t=0.5 the amplitude is about 0.0013. Outside [0,2)
			// the scale is 1.
			return 1f + Mathf.Sin(time * 50f) * Mathf.Pow(0.00004f, time) * 0.2f;
		}

		return 1f;
	}

	private void DrawUnlockIcon(Rect rect, Texture2D icon, float progress = 1)
	{
		var iconRect = RectEx.ScaleAroundAnchor(rect, 1.1f);
		// Progress of 0.99 or more, or a missing locked material, draws the icon plainly. Callers
		// pass only 0 or 1.
		var material = (progress >= 1f - 0.01f) ? null : IconLockedMaterial;
		if (material != null)
		{
			material.SetColor("_GUIColor", GUI.color);
			material.SetFloat("_Progress", progress);
			Graphics.DrawTexture(iconRect, icon, material);
		}
		else
		{
			GUI.DrawTexture(iconRect, icon);
		}
	}

	/// <summary>
	/// Lays out a centred row: an optional capsule (width lerps from the rect height to 60 by
	/// upgLerp), a 6px gap, the cost text, and the fruit icon. A cost of 0 drops the capsule and
	/// icon, shows PURCHASED, and disables the framed button.
	/// </summary>
	bool UpgradeButton(UIUtility.Group rect, int cost, float upgLerp)
	{
		var gameUnlocksManager = Game.UnlocksManager;

		var canAfford = gameUnlocksManager.CanAfford(cost);

		var enableSecondButton = cost > 0;
		var showPrice = cost > 0;

		var costStr = cost > 0 ? cost.ToString() : "PURCHASED";
		var buttonWidth = enableSecondButton ? Mathf.Lerp(rect.height, 60f, upgLerp) : 0f;
		var buttonOffset = enableSecondButton ? 6 : 0;

		Vector2 costStrSize = CostStyle.CalcSize(costStr);
		Vector2 costImageSize = showPrice ? UnityHelper.SizeWithHeight(FruitIcon, rect.height) : Vector2.zero;

		using (var triple = rect.HCenter(buttonWidth + buttonOffset + costStrSize.x + costImageSize.x, 0.5f))
		{
			if (enableSecondButton)
			{
				using (var confirmButtonFrame = triple.WidthSlice(buttonWidth))
				using (new UIUtility.GUIAlpha(canAfford ? 1f : 0.5f))
				{
					DrawCircleCapsule(confirmButtonFrame);

					// The plus icon fades out as the confirm label fades in.
					if (upgLerp < 1f)
					{
						using (new UIUtility.GUIAlpha(1f - upgLerp))
						{
							GUI.DrawTexture(confirmButtonFrame.Anchor(UnityHelper.Size(PlusIcon)), PlusIcon);
						}
					}

					if (upgLerp > 0f)
					{
						using (new UIUtility.SkinAlignment(ConfirmStyle.Style, TextAnchor.MiddleCenter))
						using (new UIUtility.GUIAlpha(upgLerp))
						{
							// Word wrap is switched off only for this label and then restored,
							// because the style is shared.
							var oldWW = ConfirmStyle.Style.wordWrap;
							ConfirmStyle.Style.wordWrap = false;
							ConfirmStyle.Draw(confirmButtonFrame, "confirm");
							ConfirmStyle.Style.wordWrap = oldWW;
						}
					}
				}
				triple.WidthSlice(buttonOffset);
			}

			// A click anywhere in the rect counts while active, as well as a click on the framed
			// button itself.
			var clicked = IsActive && UIControl.IsClicked(rect);
			clicked |= FramedButton(triple.Clone(), cost > 0 ? FruitIcon : null, costStr, enableSecondButton && cost > 0);
			return clicked;
		}
	}

	bool FramedButton(UIUtility.Group cell, Texture2D icon, string text, bool enabled)
	{
		// Returns false whenever the menu is inactive, even if the button was clicked.
		return UIResources.FramedButton(cell, icon, text, CostStyle, enabled) && IsActive;
	}

	void DrawCircleCapsule(Rect rect)
	{
		var ctrlTexture = UIResources.ItemFrame.Style.normal.background;
		// When wider than tall, the texture's left half is drawn as a left end cap half the height
		// wide, its right half as the right cap, and the zero-width column at u=0.5 is stretched
		// across the middle.
		if (rect.width > rect.height + 1f)
		{
			using (var b = new UIUtility.Group(rect))
			{
				GUI.DrawTextureWithTexCoords(b.WidthSlice(b.height / 2), ctrlTexture, new Rect(0.0f, 0, 0.5f, 1));
				GUI.DrawTextureWithTexCoords(b.WidthSlice(b.height / 2, true), ctrlTexture, new Rect(0.5f, 0, 0.5f, 1));
				GUI.DrawTextureWithTexCoords(b.Clone(), ctrlTexture, new Rect(0.5f, 0, 0, 1));
			}
		}
		else
		{
			GUI.DrawTexture(rect, ctrlTexture);
		}
	}

	private void DrawLabel(Rect rect, string str, UIStyle style, TextAnchor anchor)
	{
		using (new UIUtility.SkinAlignment(style.Style, anchor))
		{
			GUI.Label(rect, str, style.Style);
		}
	}

	static Vector2 Swizzle(Vector2 vec)
	{
		return new Vector2(vec.y, vec.x);
	}

	void Rotate90DrawRect(Rect from, Rect to, float lerp, float rotation, Action<Rect, float> callback)
	{
		var newCenter = Vector2.Lerp(from.center, to.center, lerp);
		var newSize = Vector2.Lerp(Swizzle(from.Size()), to.Size(), lerp);
		rotation = rotation * (1f - lerp);
		callback(UnityHelper.ToRect(newCenter, newSize), rotation);
	}

	Rect GetCardRect(Rect firstCardRect, int a)
	{
		// Offsets the first card by (index - ScrollN) card widths, then shrinks it around its
		// anchor by the fixed factor.
		return RectEx.ScaleAroundAnchor(RectEx.OffsetN(firstCardRect, new Vector2(a - (scroller != null ? scroller.ScrollN : 0f), 0)), 0.9259259f);
	}

	void DrawStars(Rect area, float separation, int value, int max)
	{
		// max is raised to value so the filled part never overflows.
		if (value > max)
		{
			max = value;
		}

		var imageSize = UnityHelper.Size(StarImage);
		// The area is sized to max stars wide. Filled stars get value/max of the width with
		// texture coordinates value units wide; the rest uses max-value units at half alpha. For
		// example, value 2 and max 5 give 2/5 filled and 3/5 dimmed.
		using (var cell = new UIUtility.Group(area).Anchor(new Vector2(imageSize.x * max, imageSize.y), new Vector2(0.5f, 0.5f), UIScale.Uniform))
		{
			if (value > 0)
			{
				GUI.DrawTextureWithTexCoords(cell.WidthSlice(cell.width * value / max), StarImage, new Rect(0, 0, value, 1));
			}
			if (value < max)
			{
				using (new UIUtility.GUIAlpha(0.5f))
				{
					GUI.DrawTextureWithTexCoords(cell.Clone(), StarImage, new Rect(0, 0, max - value, 1));
				}
			}
		}
	}

	float GetRotation(int seed)
	{
		return Mathf.Sin(seed * 2.5f + seed * seed * 0.4f + 0.5f) * 4f;
	}

	int GetSelectedAnimalId()
	{
		// Returns 0 when no start animal is set. The search stops at the last index, so an animal
		// not in the list also yields the last index (4 of 5 animals).
		var animals = Animals;

		int resultIndex = 0;
		var gameSelectedAnimal = Game.GetSelectedStartAnimal();
		if (gameSelectedAnimal == null)
		{
			return 0;
		}

		for (; resultIndex < animals.Length - 1; ++resultIndex)
		{
			if (gameSelectedAnimal == animals[resultIndex])
			{
				break;
			}
		}
		return resultIndex;
	}

	private float AddWithLimits(float value, float min, float max, float pow, float amount)
	{
		if (amount > 0 ? value + amount <= max : value + amount >= min)
		{
			return value + amount;
		}
		if (value < min)
		{
			value = min - (Mathf.Pow(min - value + 1f, pow) - 1f);
		}
		if (value > max)
		{
			value = max + (Mathf.Pow(value - max + 1f, pow) - 1f);
		}
		value += amount;
		if (value < min)
		{
			value = min - (Mathf.Pow(min - value + 1f, 1f / pow) - 1f);
		}
		if (value > max)
		{
			value = max + (Mathf.Pow(value - max + 1f, 1f / pow) - 1f);
		}
		return value;
	}

	private void ChooseAnimal(UnlockAnimal animal, bool tryUnlock, bool bobbleAnimal = true)
	{
		// AttemptUnlock may complete later through the callback. The callback re-enters with
		// tryUnlock false only if the animal is now unlocked, and plays the unlock sound. A false
		// return plays the invalid sound.
		if (!animal.Unlocked && tryUnlock)
		{
			var lockFail = !UnlocksManager.AttemptUnlock(animal, (_animal) =>
			{
				if (!_animal.Unlocked)
				{
					return;
				}
				ChooseAnimal(_animal, false);
				AnimalUnlockedSound.Play();
			});

			if (lockFail)
			{
				InvalidSound.Play();
			}
		}

		// Runs only for an unlocked animal: sets the start hero and its variant, then bobbles
		// every panel page showing that animal.
		if (animal.Unlocked)
		{
			Game.SetStartHero(animal);
			Game.ChangeHeroVariant(animal);

			if (bobbleAnimal && swipeyPanel != null)
			{
				foreach (var item in swipeyPanel.Items)
				{
					if (item == null || item.Index < 0 || item.Index >= Animals.Length)
					{
						continue;
					}
					var itemAnimal = Animals[item.Index];
					if (itemAnimal == animal)
					{
						item.Tag.Bobble();
					}
				}
			}
		}
	}

	public bool CheckForNewUpgrades()
	{
		var lastSelAnimalIndex = GetSelectedAnimalId();
		UnlockAnimal selectedAnimal = lastSelAnimalIndex >= 0 ? Animals[lastSelAnimalIndex] : null;

		if (selectedAnimal == null)
		{
			return false;
		}

		// Cost is computed here as constant plus factor × level. Returns true as soon as any
		// non-maxed path is affordable with the current fruit.
		for (int i = 0; i < selectedAnimal.Archetype.UpgradePaths.Length; ++i)
		{
			var archetype = selectedAnimal.Archetype.UpgradePaths[i];

			var level = selectedAnimal.UpgradeLevels[i];
			var cost = selectedAnimal.UpgradeCostConstant + selectedAnimal.UpgradeCostLevelFactor * level;

			if (level < archetype.MaxLevel && cost <= UnlocksManager.FruitCurrency)
			{
				return true;
			}
		}

		return false;
	}

	void NotifyAnimalUpgraded(UnlockAnimal animal)
	{
		// Reapplies the start hero and variant after an upgrade without bobbling the page.
		ChooseAnimal(animal, false, false);
	}

	public bool GetHasNewUpgrades(int fruitCount = -1)
	{
		// The default -1 means the current fruit currency is used. True if any upgrade's
		// GetUpgradeCost fits within fruitCount.
		if (fruitCount == -1)
		{
			fruitCount = UnlocksManager.FruitCurrency;
		}

		var lastSelAnimalIndex = GetSelectedAnimalId();
		UnlockAnimal selectedAnimal = lastSelAnimalIndex >= 0 ? Animals[lastSelAnimalIndex] : null;

		if (selectedAnimal != null)
		{
			for (int i = 0; i < selectedAnimal.UpgradeLevels.Length; ++i)
			{
				var cost = selectedAnimal.GetUpgradeCost(i);
				if (fruitCount >= cost)
				{
					return true;
				}
			}
		}

		return false;
	}
}
