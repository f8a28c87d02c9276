/*
 * Drives one player's army-selection panel, which slides up from the bottom of the screen with two
 * gears turning at its sides. The constructor fills a two-row grid of small cards with every slot
 * that is neither Action nor Unit, builds a row of numArmySlots picked-card holders, and pre-fills
 * the first holder with the player's Outpost. Update runs each frame: it animates the panel, grid,
 * selector and gears, and recomputes the allfilled and noEconomy flags. SelectUnit and
 * ToggleUnitSelection act on the hovered cell and read the selector colour that Update set, so
 * Update must run between a cursor move and a pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
	class ArmyCard
	{
		Vector2 buildingMoverTarget;
		Sprite buildingMover;
		Sprite selectorGear;
		Sprite toggleGear;
		Sprite[] driveGears = new Sprite[2];
		Sprite[] lockedImages;
		Vector2 slotSize;
		Vector2 slotPos;
		Vector2 largeDetailSize;
		Vector2 charMaxSize;
		int gridWidth;
		int gridHeight;
		int playerID;
		int slotStart = 0;
		UIElement onSelect;
		bool visible = false;
		public UIElement ui;
		public int numArmySlots;
		public int selectedArmySlot = 0;
		public int numAllSlots;
		public int sx = 0;
		public int sy = 0;
		public UIElement[,] selectionGrid;
		public Sprite selector;
		bool retract;
		public Vector2 CardPosition;
		public float vel;
		float totalTime = 0;
		bool allfilled = false;
		bool noEconomy = true;

		/// <summary>
		/// allSlots supplies the candidate cards, and pID picks the per-player textures and the
		/// panel colour; gWidth and gHeight size selectionGrid. Only two rows of that grid are on
		/// screen at once.
		/// </summary>
		public ArmyCard(List<SlotDef> allSlots, int pID, int gWidth, int gHeight)
		{
			gridWidth = gWidth;
			gridHeight = gHeight;
			playerID = pID;

			selectorGear = new Sprite();
			selectorGear.RenderMode = Culler.RenderMode.ScreenSpace;
			toggleGear = new Sprite();
			toggleGear.RenderMode = Culler.RenderMode.ScreenSpace;

			// Both drive gears start at the top-left screen origin; Show moves them below the
			// screen before the panel first rises.
			for (int i = 0; i < 2; i++) 
			{
				driveGears[i] = new Sprite("MiscArt/uigear", Game1.content);
				driveGears[i].RenderMode = Culler.RenderMode.ScreenSpace;
				driveGears[i].Size = new Vector2(200, 200);
			}

			ContentManager content = Game1.content;
			onSelect = UIManager.Load("Content/UI/ArmySelectScreen/onselectui.xml", content);
			// The number of picked-card holders is capped by Player.MaxSlots, even when more slot
			// definitions exist.
			numArmySlots = Math.Min(Player.MaxSlots, allSlots.Count);

			selector = new Sprite("UI/Global/highlight_big_card", content);

			ui = UIManager.Load("Content/UI/ArmySelectScreen/SelectPanel", content);
			// Each player's panel is offset 600 pixels to the right per player ID. Its Y is moved
			// to the bottom of the screen further down, once the cards are built.
			ui.ScreenPosition = new Vector2(playerID * 600, 0);

			charMaxSize = ui.GetElementByName("char").Sprite.Size;

			UIElement largeDetail = ui.GetElementByName("large detail card");
			largeDetailSize = largeDetail.Size * new Vector2(0.8f);

			if (playerID == 0)
				ui.GetElementByName("PlayerNmberPanel").SetTexture("UI/ArmySelectScreen/nametag_blue");
			else
				ui.GetElementByName("PlayerNmberPanel").SetTexture("UI/ArmySelectScreen/nametag_red");

			// make selection grid
			float dx = 63;
			UIElement backs = ui.GetElementByName("big card container backs");
			UIElement backSample = ui.GetElementByName("big card container backs").GetElementByName("sample");
			int c = 0;
			// Lays out 2 × gridWidth card backs, 63 pixels apart horizontally and 83 vertically.
			// The first iteration reuses the sample element itself, and the rest are copies.
			for (int kk = 0; kk < 2; kk++)
			{
				for (int i = 0; i < gridWidth; i++)
				{
					UIElement newBack = backSample;
					if (c > 0)
						newBack = backSample.Copy();

					backs.AddChild(newBack);

					newBack.Position = new Vector2(i * dx, kk * 83);
					newBack.Hide();

					c++;
				}
			}

			UIElement small = UIManager.Load("Content/UI/Global/building_card_med", content);
			// The template is taken out of UIManager.uis, so it lives on only as a child added
			// below.
			UIManager.uis.Remove(small);

			UIElement outerContainer = ui.GetElementByName("big card container");
			Vector2 smallContsize = small.GetSize();
			Vector2 smallIconContSize = small.GetElementByName("building").Size;
			Vector2 smallIconContPos = small.GetElementByName("building").Position;

			selectionGrid = new UIElement[gridWidth, gridHeight];

			numAllSlots = 0;
			for (int i = 0; i < allSlots.Count; i++)
			{
				// Cards with the Action or Unit flag are skipped; every other slot becomes a small
				// card, and numAllSlots counts them.
				if(!(allSlots[i].category.HasFlag(SlotDef.Category.Action) || allSlots[i].category.HasFlag(SlotDef.Category.Unit)))
				{
					UIElement newSmall;
					
					if (numAllSlots == 0)
						newSmall = small;
					else
						newSmall = small.Copy();

					outerContainer.AddChild(newSmall);

					newSmall.Name = allSlots[i].name;

					Texture2D tempTex = TextureMgr.GetTexture(allSlots[i].texture[pID]);

					newSmall.GetElementByName("building").SetTexture(allSlots[i].texture[pID]);
					// The icon is given the size returned for its texture within the template's
					// icon box, then centred in that box by splitting the leftover width and
					// height equally.
					Vector2 newSize = MoreMath.GetUniformSizeForMaxSize(
						new Vector2(tempTex.Width, tempTex.Height), smallIconContSize);

					newSmall.GetElementByName("building").Size = newSize;
					newSmall.GetElementByName("building").Position = smallIconContPos +
						new Vector2((smallIconContSize.X - newSize.X) * 0.5f,
									(smallIconContSize.Y - newSize.Y) * 0.5f);

					string temp = Slot.GetColorForSlot(allSlots[i]);
					newSmall.GetElementByName("card").SetTexture("UI/Global/card_big_bg_" + temp);
					numAllSlots++;
					bool placed = false;
					// Puts the card in the first empty cell in row-major order. If every cell is
					// taken, the card is still a child of the container but has no grid cell.
					for (int y = 0; y < gridHeight && !placed; y++)
					{
						for (int x = 0; x < gridWidth; x++)
						{
							if (selectionGrid[x, y] == null)
							{
								selectionGrid[x, y] = newSmall;
								selectionGrid[x, y].Position = new Vector2(x * dx, y * 83);
								placed = true;
								break;
							}
						}
					}

					newSmall.Name = allSlots[i].name;
				}
			}

			UIElement origSizeConstrol = UIManager.Load("Content/UI/Global/building_card", content);
			UIManager.uis.Remove(origSizeConstrol);
			slotSize = origSizeConstrol.GetElementByName("building").Size;
			slotPos = origSizeConstrol.GetElementByName("building").Position;

			UIElement selCards = ui.GetElementByName("selected cards");
			// Builds the picked-card holders 62 pixels apart. A holder named "none" counts as
			// empty; Update hides it and the pick and unpick code fills or clears it.
			for (int i = 0; i < numArmySlots; i++)
			{
				UIElement selSlots;
				if (i == 0)
					selSlots = origSizeConstrol;
				else
					selSlots = origSizeConstrol.Copy();
				selCards.AddChild(selSlots);

				selSlots.Name = "none";
				selSlots.GetElementByName("building").SetTexture("whitepixel");
				selSlots.Position = new Vector2(i * 62, 0);
				selSlots.Hide();
			}

			Player myPlayer = Structure.PlayerMap[playerID];
			// Holder 0 always starts with the Outpost. SetArmySlot advances selectedArmySlot, so
			// with more than one holder the next pick goes into holder 1.
			SetArmySlot(ui.GetElementByName("selected cards").GetChild(0),
				(Slot)myPlayer.FindSlotByKey(Structure.Key.Outpost), playerID);

			Vector2 temppos = ui.ScreenPosition;
			temppos.Y = ViewContext.Active.camera.screenSize.Y;
			ui.ScreenPosition = temppos;

			// card backs
			UIElement cardBackSample = ui.GetElementByName("selected card backs").GetElementByName("sample");
			UIElement cardBacks = ui.GetElementByName("selected card backs");
			// Card backs for the holders sit one sprite width plus 5 pixels apart.
			for (int i = 0; i < numArmySlots; i++)
			{
				UIElement newBack = cardBackSample;
				if (i > 0)
					newBack = cardBackSample.Copy();

				cardBacks.AddChild(newBack);

				newBack.Position = new Vector2((cardBackSample.Sprite.Size.X + 5) * i, 0);
				newBack.Hide();
			}

			buildingMover = new Sprite();
			buildingMover.Show();
			buildingMover.Z = 1f;
			buildingMover.RenderMode = Culler.RenderMode.ScreenSpace;
		}

		/// <summary>
		/// Fits the character texture to the box size read in the constructor. The offset is added
		/// to the element's current position: the character is centred horizontally and placed 90%
		/// of the way down the spare height. For example, a 200×300 box and a 200×150 result add
		/// (0, 135).
		/// </summary>
		public void SetCharacterImage(string texName)
		{
			Texture2D tempTex = TextureMgr.GetTexture(texName);
			ui.GetElementByName("char").SetTexture(texName);
			Vector2 newSize = MoreMath.GetUniformSizeForMaxSize(
				new Vector2(tempTex.Width, tempTex.Height), charMaxSize);

			ui.GetElementByName("char").Size = newSize;
			ui.GetElementByName("char").Position +=
				new Vector2((charMaxSize.X - newSize.X) * 0.5f,
							(charMaxSize.Y - newSize.Y) * 0.9f);
		}

		/// <summary>
		/// temp is a slot name looked up with Slot.GetSlotDefByName. An unknown name shows the
		/// locked text and a grey panel; a known one shows its name, its first cost cast to int,
		/// its description, and a panel in its colour.
		/// </summary>
		public void UpdateSlotPreview(string temp, string textureName)
		{
			UIElement largeDetail = ui.GetElementByName("large detail card");

			if(Slot.GetSlotDefByName(temp) == null)
			{
				ui.GetElementByName("DetailTitle").Text = "Locked" ;
				ui.GetElementByName("DetailBuildingPrice").Text = "--" ;
				ui.GetElementByName("DetailBuildingFunction").Text = "Play the campaign to unlock";
				ui.GetElementByName("details panel").SetTexture("UI/ArmySelectScreen/panel_grey");
			}
			else
			{
				ui.GetElementByName("DetailTitle").Text = Slot.GetSlotDefByName(temp).name;
				ui.GetElementByName("DetailBuildingPrice").Text = ((int)Slot.GetSlotDefByName(temp).costs[0]).ToString();
				ui.GetElementByName("DetailBuildingFunction").Text = Slot.GetSlotDefByName(temp).desc;
				ui.GetElementByName("details panel").SetTexture("UI/ArmySelectScreen/panel_" + Slot.GetColorForSlot(Slot.GetSlotDefByName(temp)));
			}

			Texture2D tempTex = TextureMgr.GetTexture(textureName);
			largeDetail.SetTexture(textureName);
			// Vector2.Clamp caps each axis at the texture's own pixel size, so the preview is
			// never larger than the source image within the 96×96 fit.
			largeDetail.Size = Vector2.Clamp(MoreMath.GetUniformSizeForMaxSize(
				new Vector2(tempTex.Width, tempTex.Height), 
				new Vector2(96, 96)), Vector2.Zero, new Vector2(tempTex.Width, tempTex.Height));
		}

		/// <summary>
		/// On a hidden-to-visible change only, both gears are put one gear height below the screen
		/// and the panel is put at the screen bottom with zero speed, so Update replays the rise.
		/// Calling Show while already visible just re-shows the elements.
		/// </summary>
		public void Show()
		{
			if (!visible)
			{
				for (int i = 0; i < 2; i++)
				{
					// The left gear sits 30% of its width inside the card's left edge, and the
					// right gear sits 30% of its width inside the tray's right edge.
					float sx = CardPosition.X + driveGears[i].Size.X * 0.3f;
					if (i == 1)
						sx = CardPosition.X + ui.GetElementByName("Tray").Sprite.Size.X - driveGears[i].Size.X * 0.3f;

					if (i == 0)
						driveGears[i].Position = new Vector2(sx ,ViewContext.Active.camera.screenSize.Y + driveGears[i].Size.Y);
					if (i == 1)
						driveGears[i].Position = new Vector2(sx ,ViewContext.Active.camera.screenSize.Y + driveGears[i].Size.Y);
				}

				vel = 0;
				ui.ScreenPosition = new Vector2(CardPosition.X,ViewContext.Active.camera.screenSize.Y);
			}
			toggleGear.Show();
			selectorGear.Show();
			ui.Show();
			visible = true;
		}

		/// <summary>
		/// Without force, only visible is cleared, and Update lets the panel fall away on its own.
		/// With force, the gears, panel, ready bar and both gears tied to the cursor disappear at
		/// once. vel is reset only if the card was visible.
		/// </summary>
		public void Hide(bool force)
		{
			if (visible)
			{
				vel = 0;
			}
			visible = false;
			if (force)
			{
				for (int i = 0; i < 2; i++)
					driveGears[i].Hide();
				ui.Hide();
				ui.GetElementByName("ReadyBar").Hide();
				toggleGear.Hide();
				selectorGear.Hide();
			}

		}

		/// <summary>
		/// Unloads both loaded UI trees and hides the sprites; the card is not meant to be shown
		/// again afterwards.
		/// </summary>
		public void Shutdown()
		{
			ui.GetElementByName("ReadyBar").Hide();
			UIManager.UnLoad(onSelect);
			UIManager.UnLoad(ui);
			buildingMover.Hide();
			selectorGear.Hide();
			toggleGear.Hide();
			for (int i = 0; i < 2; i++)
			{
				selector.Hide();
				driveGears[i].Hide();
			}
		}

		/// <summary>
		/// Horizontal moves wrap around, so -1 from column 0 goes to gridWidth-1. Vertical moves
		/// stay within rows 0–1, and pushing past a row scrolls slotStart by a whole row, clamped
		/// to 0..gridWidth. With gridWidth 5 and sy 1, a move down keeps sy at 1 and sets slotStart
		/// to 5. The method returns true in every case.
		/// </summary>
		public bool TryMoveGrid(int xC, int yC)
		{
			int nx = sx + xC;
			if (nx < 0)
				nx = gridWidth - 1;
			if (nx > gridWidth - 1)
				nx = 0;
			int ny = sy + yC;

			if (ny < 0)
			{
				ny = 0;
				slotStart -= gridWidth;
				if (slotStart < 0)
					slotStart = 0;
			}
			if (ny > 1)
			{
				ny = 1;
				slotStart += gridWidth;
				if (slotStart > gridWidth)
					slotStart = gridWidth;
			}
			sx = nx;
			sy = ny;
			return true;
		}

		/// <summary>
		/// The visible row sy is turned into a grid row by adding the number of rows scrolled
		/// (slotStart / gridWidth). A null cell means there is no card under the cursor.
		/// </summary>
		public UIElement GetSelectedGridUI()
		{
			return selectionGrid[sx, sy + slotStart / gridWidth];
		}

		public void Update(float delta)
		{
			// totalTime only drives the ready-button frame further down.
			totalTime += delta;
			Vector2 tempPos = ui.ScreenPosition;
			// vel grows by 1800 per second while visible and falls by 1800 per second while
			// hidden, so the panel accelerates up and then decelerates into a fall. The clamp
			// below stops it rising past CardPosition.Y.
			if(visible)
				vel += 1800 * delta;
			else
				vel -= 1800 * delta;

			tempPos.Y -= delta * vel;
			if (tempPos.Y < CardPosition.Y)
				tempPos.Y = CardPosition.Y;
			ui.ScreenPosition = tempPos;

			for (int i = 0; i < 2; i++)
			{
				float sx = CardPosition.X + driveGears[i].Size.X * 0.3f;
				if (i == 1)
					sx = CardPosition.X + ui.GetElementByName("Tray").Sprite.Size.X - driveGears[i].Size.X * 0.3f;
				driveGears[i].Z = 0.3f;
				// Visible gears ease up to the screen bottom at 10× delta per frame. Hidden gears
				// only ease back down once the panel itself is below the screen.
				if (visible)
					driveGears[i].Position = Vector2.Lerp(driveGears[i].Position, new Vector2(sx, ViewContext.Active.camera.screenSize.Y), delta * 10f);
				else if(ui.ScreenPosition.Y > ViewContext.Active.camera.screenSize.Y)
					driveGears[i].Position = Vector2.Lerp(driveGears[i].Position, new Vector2(sx ,ViewContext.Active.camera.screenSize.Y + driveGears[i].Size.Y), delta * 10f);

				// Gears spin only while the panel is still below its resting Y, in opposite
				// directions. The angle is (vel·delta/width)·0.5; for example, vel 600, delta 1/60
				// and width 200 give 0.025 radians.
				if (tempPos.Y > CardPosition.Y)
				{
					float angle = vel * delta / driveGears[i].Size.X * 0.5f;
					if (i == 0)
						driveGears[i].Rotation -= angle;
					if (i == 1)
						driveGears[i].Rotation += angle;
				}
			}

			UIElement selSlots = ui.GetElementByName("selected cards");
			UIElement selGrid = ui.GetElementByName("big card container");

			Player p = Structure.PlayerMap[playerID];

			UIElement hovered = GetSelectedGridUI();

			selector.Origin = new Vector2(0, 0);
			selector.RenderMode = Culler.RenderMode.ScreenSpace;
			// The pick prompt and highlight follow the panel's visibility; a null hovered cell
			// hides the prompt again below.
			if (ui.Visible)
			{
				onSelect.Show();
				selector.Show();
			}
			else
			{
				onSelect.Hide();
				selector.Hide();
			}

			// The selector gear follows the highlight's centre vertically, and its rotation eases
			// toward (sx − sy) radians, so each cursor move visibly turns it.
			selectorGear.Position = new Vector2(ui.ScreenPosition.X + 55, MoreMath.Lerp(selectorGear.Position.Y, selector.Center.Y, delta * 20));
			selectorGear.Size = new Vector2(100, 100);
			selectorGear.Z = 0.3f;
			selectorGear.Rotation = MoreMath.Lerp(selectorGear.Rotation, (sx - sy) * 1f, delta * 10);

			toggleGear.Position = ui.GetElementByName("Tray").Sprite.Center + ui.GetElementByName("Tray").Sprite.Size * new Vector2(0.2f, 0.2f);
			toggleGear.Size = new Vector2(350, 350);
			toggleGear.Z = 0.28f;
			// The tray gear turns 0.5 radian per filled pick index.
			toggleGear.Rotation = MoreMath.Lerp(toggleGear.Rotation, selectedArmySlot * 0.5f, delta * 4);

			selector.Z = 0.59f;
			// Colour, prompt text and button image are reset to the "Pick" state every frame. They
			// switch to "Unpick" and red only if the hovered card matches a holder, and SelectUnit
			// and ToggleUnitSelection rely on that red colour.
			selector.Color = Color.White;
			selector.SetTexture("UI/Global/highlight_big_card", Game1.content);
			onSelect.GetElementByName("buttontext").Text = "Pick";

			onSelect.GetElementByName("a brn").SetTexture(Game1.GetImageForButton(Buttons.A, p.InputDevice, onSelect.GetElementByName("a brn").Size));

			if (hovered != null)
			{
				selector.Position = hovered.ScreenPosition - new Vector2(3, 2);
				// Holders and grid cards are compared through the Slot each name resolves to.
				Slot modName = p.FindSlotByName(hovered.Name);
				for (int i = 0; i < numArmySlots; i++)
				{
					Slot isName = p.FindSlotByName(selSlots.GetChild(i).Name);
					if (isName == modName)
					{
						onSelect.GetElementByName("a brn").SetTexture(Game1.GetImageForButton(Buttons.B, p.InputDevice, onSelect.GetElementByName("a brn").Size));
						onSelect.GetElementByName("buttontext").Text = "Unpick";
						selector.Color = Color.Red;
						break;
					}
				}
				selector.Size = hovered.GetElementByName("card").Size * hovered.ScaleMod;
				onSelect.GetElementByName("text").Text = modName.name;
				onSelect.ScreenPosition = hovered.ScreenPosition + 
					hovered.GetElementByName("card").Size * new Vector2(0.5f, 1) - new Vector2(10,20);
			}
			else
			{
				onSelect.Hide();
				selector.Color = Color.Red;
				// With no card under the cursor, a red highlight still marks the empty cell, using
				// the same 63×83 spacing as the grid.
				selector.Position = selGrid.ScreenPosition + new Vector2(sx, sy) * new Vector2(63, 83);
				selector.Size = new Vector2(68,86);
			}

			// The flying icon eases toward its target at 20× delta per frame and is hidden once it
			// is within one pixel.
			buildingMover.Position = Vector2.Lerp(buildingMover.Position, buildingMoverTarget, delta * 20);
			buildingMover.Origin = Vector2.Zero;
			buildingMover.Z = 0.41f;
			buildingMover.Size = new Vector2(48, 60);
			if (Vector2.Distance(buildingMover.Position, buildingMoverTarget) > 1)
				buildingMover.Show();
			else
				buildingMover.Hide();

			// Both flags are recomputed from scratch each frame. Any holder whose name doesn't
			// resolve to a Slot clears allfilled, and any resolved Economy slot clears noEconomy.
			allfilled = true;
			noEconomy = true;
			for (int i = 0; i < numArmySlots; i++)
			{
				UIElement currSlot = selSlots.GetChild(i);
				// Undoes the 1.2 bump that a rejected pick sets, easing the holder back to normal
				// scale.
				currSlot.ScaleMod = Vector2.Lerp(currSlot.ScaleMod, Vector2.One, delta * 5);
				string temp = currSlot.Name;

				Slot currSlotDef = p.FindSlotByName(temp);
				if (currSlotDef == null)
					allfilled = false;
				if(currSlotDef != null)
					if(currSlotDef.category.HasFlag(SlotDef.Category.Economy))
						noEconomy = false;

				if (temp == "none") currSlot.Hide();
				else currSlot.Show();

				currSlot.GetElementByName("tooltip container").Hide();
				if (playerID == 0)
					currSlot.GetElementByName("scene").SetTexture("UI/Global/card_scene_blue");
				else
					currSlot.GetElementByName("scene").SetTexture("UI/Global/card_scene");

				Texture2D tempTex = TextureMgr.GetTexture(currSlot.GetElementByName("building").Sprite.TextureName);
				// Each holder's icon is refitted every frame, because unpicking copies texture
				// names between holders. The icon is centred horizontally and set 90% of the way
				// down the spare height.
				Vector2 newSize = MoreMath.GetUniformSizeForMaxSize(new Vector2(tempTex.Width, tempTex.Height),
					slotSize);
				currSlot.GetElementByName("building").Size = newSize;
				currSlot.GetElementByName("building").Position = slotPos +
					new Vector2((slotSize.X - newSize.X) * 0.5f, (slotSize.Y - newSize.Y) * 0.9f);
			}

			if (p.InputDevice == InputDevice.Keyboard)
			{
					ui.GetElementByName("readybutton").SetTexture("UI/Global/btn_key_rect_Enter_med");
					ui.GetElementByName("backbutton").SetTexture("UI/Global/btn_key_rect_Shift_med");
					ui.GetElementByName("Re Pick").GetElementByName("Btn").SetTexture("UI/Global/btn_key_rect_Shift_med");
			}
			if (p.InputDevice != InputDevice.Keyboard)
			{
				ui.GetElementByName("readybutton").SetTexture("UI/Global/btn_xbox_start_med");
				ui.GetElementByName("backbutton").SetTexture("UI/Global/btn_xbox_b_wide_med");
				ui.GetElementByName("Re Pick").GetElementByName("Btn").SetTexture("UI/Global/btn_xbox_b_wide_med");
			}

			// Cycles three frames at 8 per second; for example, totalTime 1.3 gives frame 10 % 3 =
			// 1.
			ui.GetElementByName("readybutton").Sprite.CurrAnimation = (int)(totalTime * 8.0f) % 3;

			// The ready button appears only when every holder is filled and at least one holds an
			// Economy slot; otherwise the economy notice replaces it.
			if (allfilled)
			{
				ui.GetElementByName("mask").Show();
				ui.GetElementByName("ReadyBar").Show();
				if (noEconomy)
				{
					ui.GetElementByName("readybutton").Hide();
					ui.GetElementByName("EconomyText").Show();
				}
				else
				{
					ui.GetElementByName("readybutton").Show();
					ui.GetElementByName("EconomyText").Hide();
				}
			}
			else
			{
				ui.GetElementByName("mask").Hide();
				ui.GetElementByName("ReadyBar").Hide();
			}

			Vector2 tarPillPos = ui.GetElementByName("pill").Position;
			// The scroll pill's target is the scrolled fraction of two rows. For example, with
			// gridWidth 5 and slotStart 5, it moves halfway down the scroll bar.
			tarPillPos.Y = ui.GetElementByName("scroll").Size.Y * (slotStart / (float)(gridWidth * 2));
			ui.GetElementByName("pill").Position = Vector2.Lerp(ui.GetElementByName("pill").Position, tarPillPos, delta * 10);
			// Container children are taken in the order they were added, and only indices in
			// [slotStart, slotStart + 2·gridWidth) are shown. For gridWidth 5 and slotStart 5,
			// child 7 gets display cell (2,0) and grid cell [2,1], at position (126,0).
			for (int i = 0; i < numAllSlots; i++)
			{
				UIElement smlSlots = selGrid.GetChild(i);

				if (i < slotStart || i >= slotStart + gridWidth * 2)
					smlSlots.Hide();
				else
				{
					int cx = (i - slotStart) % gridWidth;
					int cy = (i - slotStart) / gridWidth;

					int sx = i % gridWidth;
					int sy = i / gridWidth;
					smlSlots.Show();

					selectionGrid[sx, sy].Position = new Vector2(cx * 63, cy * 83);
				}

				string temp = smlSlots.Name;
				Slot currSlotDef = Structure.PlayerMap[playerID].FindSlotByName(temp);

				smlSlots.ScaleOrigin = smlSlots.Position + smlSlots.GetElementByName("card").Size * 0.5f;
				// The hovered card grows toward 1.35× around its centre while other cards ease
				// back to 1×.
				if (smlSlots == hovered && ui.Visible)
					smlSlots.ScaleMod = Vector2.Lerp(smlSlots.ScaleMod, new Vector2(1.35f), delta * 40);
				else
					smlSlots.ScaleMod = Vector2.Lerp(smlSlots.ScaleMod, Vector2.One, delta * 60);

				smlSlots.GetElementByName("dimmer").Sprite.Alpha = (byte)0;
				if (playerID == 0)
					smlSlots.GetElementByName("scene").SetTexture("UI/Global/card_scene_blue");
				else
					smlSlots.GetElementByName("scene").SetTexture("UI/Global/card_scene");

				smlSlots.GetElementByName("selectedcheck").Sprite.Alpha = (byte)0;
				// Any grid card whose name matches a holder is dimmed to alpha 200 and shows its
				// check mark.
				for (int j = 0; j < numArmySlots; j++)
				{
					string isName = selSlots.GetChild(j).Name;
					if (isName == temp)
					{
						smlSlots.GetElementByName("dimmer").Sprite.Alpha = (byte)200;
						smlSlots.GetElementByName("selectedcheck").Sprite.Alpha = (byte)255;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Fills one holder with the slot's name, texture, card colour and first cost. It then
		/// moves selectedArmySlot forward, stopping at the last holder.
		/// </summary>
		private void SetArmySlot(UIElement selectedArmySlotUI, Slot s, int pID)
		{
			selectedArmySlotUI.Name = s.name;
			selectedArmySlotUI.GetElementByName("building").SetTexture(s.texture(pID));
			string temp = Slot.GetCardColorForSlot(s);
			selectedArmySlotUI.GetElementByName("card").SetTexture(temp);
			selectedArmySlotUI.GetElementByName("cost").Text = ((int)s.GetCost(0)).ToString();
			if (++selectedArmySlot >= numArmySlots)
				selectedArmySlot = numArmySlots - 1;
		}

		/// <summary>
		/// Pick-only counterpart of ToggleUnitSelection. A null cell buzzes. A red selector,
		/// meaning the card is already picked, does nothing. Otherwise the card fills the current
		/// holder if it is "none"; if not, it buzzes and bumps the holder to 1.2× scale.
		/// </summary>
		public void SelectUnit()
		{

			UIElement hoveredGridUI = GetSelectedGridUI();
			if (hoveredGridUI == null)
			{
				// either greyed out / back / large preview
				SoundMgr.PlaySound("Sound/buzzer");
				return;
			}
			Player p = Structure.PlayerMap[playerID];

			UIElement selSlots = ui.GetElementByName("selected cards");
			string temp = hoveredGridUI.Name;
			Slot currSlotDef = p.FindSlotByName(temp);
			buildingMover.SetTexture(currSlotDef.texture(p.ID), Game1.content);

			if (selector.Color != Color.Red)
			{
				UIElement currSlot = selSlots.GetChild(selectedArmySlot);

				if (currSlot.Name == "none")
				{
					SetArmySlot(currSlot, currSlotDef, p.ID);
					// The icon flies from the grid card to the holder; both positions are read
					// after SetArmySlot.
					buildingMover.Position = hoveredGridUI.GetElementByName("building").ScreenPosition;
					
					buildingMoverTarget = currSlot.GetElementByName("building").ScreenPosition;
					SoundMgr.PlaySound("Sound/pick", 0.6f, 0, 0);
					retract = false;

				}
				else
				{
					SoundMgr.PlaySound("Sound/buzzer");
					currSlot.ScaleMod = new Vector2(1.2f);
					currSlot.ScaleOrigin = currSlot.Position + currSlot.GetElementByName("card").Size * 0.5f;
				}



			}
		}

		/// <summary>
		/// With a non-red selector and toggleOffOnly false, this picks the hovered card like
		/// SelectUnit and returns false. Otherwise it removes a pick and returns true, or returns
		/// false and buzzes when nothing can be removed.
		/// </summary>
		internal bool ToggleUnitSelection(bool toggleOffOnly)
		{
			UIElement hoveredGridUI = GetSelectedGridUI();
			if (hoveredGridUI == null)
			{
				// either greyed out / back / large preview
				return false;
			}
			Player p = Structure.PlayerMap[playerID];

			UIElement selSlots = ui.GetElementByName("selected cards");
			string temp = hoveredGridUI.Name;
			Slot currSlotDef = p.FindSlotByName(temp);
			buildingMover.SetTexture(currSlotDef.texture(p.ID), Game1.content);

			if (selector.Color != Color.Red && !toggleOffOnly)
			{
				UIElement currSlot = selSlots.GetChild(selectedArmySlot);

				if (currSlot.Name == "none")
				{
					SetArmySlot(currSlot, currSlotDef, p.ID);
					buildingMover.Position = hoveredGridUI.GetElementByName("building").ScreenPosition;

					buildingMoverTarget = currSlot.GetElementByName("building").ScreenPosition;
					SoundMgr.PlaySound("Sound/pick", 0.6f, 0, 0);
					retract = false;

				}
				else
				{
					SoundMgr.PlaySound("Sound/buzzer");
					currSlot.ScaleMod = new Vector2(1.2f);
					currSlot.ScaleOrigin = currSlot.Position + currSlot.GetElementByName("card").Size * 0.5f;
				}
			}
			else
			{
				int slotTry = -1;
				int filledpicks = 0;
				// Looks for the hovered card among the holders and counts filled holders up to
				// that point. When the card isn't picked and more than one holder is filled, the
				// last filled holder is removed instead.
				for (int i = 0; i < numArmySlots; i++)
				{
					if (selSlots.GetChild(i).Name != "none")
						filledpicks++;
					if (selSlots.GetChild(i).Name == temp)
					{
						buildingMover.Position = selSlots.GetChild(i).GetElementByName("building").ScreenPosition;

						buildingMoverTarget = hoveredGridUI.GetElementByName("building").ScreenPosition;

						slotTry = i;
						break;
					}
				}
				if (slotTry == -1 && filledpicks > 1)
					slotTry = filledpicks - 1;

				if (slotTry != -1)
				{
					SoundMgr.PlaySound("Sound/unpick", 0.6f, 0, 0);
					bool foundNone = false;
					// Shifts every later holder's name, icon and, when resolvable, colour and cost
					// left by one. For example, [Outpost, A, B, none] with A removed becomes
					// [Outpost, B, none, none], because the final "none" is copied in.
					for (int i = slotTry; i < numArmySlots - 1; i++)
					{
						if (selSlots.GetChild(i + 1).Name == "none")
							foundNone = true;
						selSlots.GetChild(i).Name = selSlots.GetChild(i + 1).Name;
						selSlots.GetChild(i).GetElementByName("building").SetTexture(selSlots.GetChild(i + 1).GetElementByName("building").TextureName);

						temp = selSlots.GetChild(i + 1).Name;
						currSlotDef = p.FindSlotByName(temp);
						if (currSlotDef != null)
						{
							string temp2 = Slot.GetCardColorForSlot(currSlotDef);
							selSlots.GetChild(i).GetElementByName("card").SetTexture(temp2);
							selSlots.GetChild(i).GetElementByName("cost").Text = ((int)currSlotDef.GetCost(0)).ToString();
						}
					}

					// If no later holder was empty, the copy leaves the last holder duplicated, so
					// it is cleared here and selectedArmySlot stays on it. Otherwise the insertion
					// point moves back one, never below 0.
					if (!foundNone)
					{
						selSlots.GetChild(numArmySlots - 1).Name = "none";
						selSlots.GetChild(numArmySlots - 1).GetElementByName("building").SetTexture("UI/Global/card_scene");
					}
					else
						selectedArmySlot--;
					if (selectedArmySlot < 0)
						selectedArmySlot = 0;
				}
				else
				{
					SoundMgr.PlaySound("Sound/buzzer", 0.6f, 0, 0);
					return false;
				}

				retract = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads the flags from the last Update; they are not recomputed here.
		/// </summary>
		internal bool HasEconomy()
		{
			return !noEconomy;
		}

		internal bool IsFilled()
		{
			return allfilled;
		}
	}
}
