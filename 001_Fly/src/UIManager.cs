/*
 * Keeps a list of loaded top-level UI trees and passes per-frame updates and input to each of
 * them. Load builds a temporary root, lets it parse the whole XML document, and then detaches the
 * first child as the real UI. It discards the temporary root and registers the child. UnLoad
 * removes a tree, hides it and shuts it down. Build maps an XML element name to a UIElement
 * subclass and falls back to a plain UIElement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
	public static class UIManager
	{
		public static List<UIElement> uis = new List<UIElement>(50);

		public static UIElement Load(string file, ContentManager content, GraphicsDevice device = null, string contentDir = null)
		{
			XDocument doc = XDocument.Load(file);

			// Well we need the top element so that Parse of the root UIElement can grab the parameters
			UIElement root = Build("UIElement");
			root.Name = "root";
			root.Root = root;
			root.Parse(doc.FirstNode, content, device, contentDir);
			root.Init();

			// HACK: file loads a root element
			// NOTE: this assumes that all ui files created will have a "root" element
			UIElement ret = root.GetChild(0);
			// The child is detached before the root is hidden and shut down, so it survives the
			// teardown.
			root.RemoveChild(ret);
			root.Hide();
			root.Shutdown();
			uis.Add(ret);


			return ret;
		}

		public static void Save(UIElement uiElem, string file)
		{
			StringBuilder xmlStr = new StringBuilder(2048);
			uiElem.SaveTo(xmlStr);

			XDocument doc = XDocument.Parse(xmlStr.ToString());
			doc.Save(file);
		}

		public static void UnLoad(UIElement ui)
		{
			uis.Remove(ui);

			// hide, then shutdown
			ui.Hide(true);
			ui.Shutdown();
			ui = null;
		}

		public static void Update(float delta)
		{
			for (int i = 0; i < uis.Count; i++)
			{
				uis[i].Update(delta);
			}
		}

		public static UIElement Build(string name)
		{
			// Any other name, including "UIElement", produces a plain UIElement.
			if (name.CompareTo("Button") == 0)
			{
				return new Button();
			}
			else if (name.CompareTo("StatusBar") == 0)
			{
				return new StatusBar();
			}
			else if (name.CompareTo("TextBox") == 0)
			{
				return new TextBox();
			}
			else if (name.CompareTo("ListBox") == 0)
			{
				return new ListBox();
			}

			return new UIElement();
		}

		public static bool HandleKeyDown(Keys key)
		{
			bool cons = false;
			// There is no early exit, so every tree sees the key even after another has consumed
			// it. The result is true if any tree consumed it.
			for (int i = 0; i < uis.Count; i++)
			{
				if (uis[i].HandleKeyDown(key))
					cons = true;
			}

			return cons;
		}

		public static bool HandleMouseDown(Buttons button)
		{
			bool handled = false;
			for (int i = 0; i < uis.Count; i++)
			{
				if (uis[i].HandleMouseDown(button))
				{
					handled = true;
				}
			}

			return handled;
		}

		public static bool HandleMouseUp(Buttons button)
		{
			// Mouse-up events are not passed to any tree and are always reported as unhandled.
			return false;
		}
	}
}
