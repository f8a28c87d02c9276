/*
 * Keeps a registry of renderables and draws them each frame. Add and Remove maintain a packed
 * array in which each registered renderable stores its own slot in rListIndex, so a removal needs
 * no search. Render filters that array by mode and culls world-space items against the active
 * camera box. It sorts the survivors with RenderableCompare so they draw in ascending Z, grouped
 * by blend, filter and texture, and passes them to the renderer set through the Renderer property.
 * That property must be assigned before Render runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
	public static class Culler
	{
		private static Renderer renderer;
		/// <summary>
		/// Slots 0 to rListCount-1 are filled, and each item's rListIndex equals its slot. Capacity
		/// is 10000; an Add beyond that throws IndexOutOfRangeException.
		/// </summary>
		private static Renderable[] RenderableList = new Renderable[10000];
		private static int rListCount = 0;
		
		public static Renderer Renderer
		{
			set
			{
				renderer = value;
			}
		}
				
		public static void Add(Renderable r)
		{
			// An rListIndex of -1 marks a renderable as unregistered, so adding the same
			// renderable twice does nothing.
			if(r.rListIndex == -1)
			{
				RenderableList[rListCount] = r;
				r.rListIndex = rListCount;
				rListCount++;
			}
		}
		
		public static void Remove(Renderable sprite)
		{
			int index = sprite.rListIndex;
			
			if(index != -1)
			{
				// The last item fills the gap. Example: with 5 items, removing slot 1 moves slot 4
				// into slot 1, sets its rListIndex to 1 and leaves 4 items.
				RenderableList[index] = RenderableList[rListCount-1];
				RenderableList[rListCount-1] = null;
				
				// When the removed item was itself the last one, the copy above put it back in its
				// own slot and the next line nulled it, so this check skips re-indexing.
				if(RenderableList[index] != null)
				{
					RenderableList[index].rListIndex = index;					
				}
				
				rListCount--;
				sprite.rListIndex = -1;
			}
		}
		
		public enum RenderMode
		{
			ScreenSpace,
			WorldSpace,
			All,
			
		}
		
		static Comparison<Renderable> comparer = RenderableCompare;
		static public List<Renderable> viewable = new List<Renderable>(5000);
		
		public static void Render(RenderMode mode)
		{	 
			viewable.Clear();
			
			BoundingBox checkBounds = ViewContext.Active.camera.BBox;				
			for(int i=0;i<rListCount;i++)
			{
				// Mode All accepts every renderable; any other mode accepts only renderables whose
				// own mode matches.
				if(RenderableList[i].RenderMode == mode || mode == RenderMode.All)
				{
					
					if(RenderableList[i].RenderMode == RenderMode.WorldSpace)
					{
						ContainmentType containment = checkBounds.Contains(RenderableList[i].BoundingBox);
						// World-space items pass when their box touches the camera box, and any
						// nonzero rotation bypasses that box test. In both cases ShouldRender must
						// also return true.
						if((containment==ContainmentType.Contains || containment==ContainmentType.Intersects || RenderableList[i].Rotation!=0) && RenderableList[i].ShouldRender())
							viewable.Add(RenderableList[i]);
					}
					else if((RenderableList[i].RenderMode == RenderMode.ScreenSpace && RenderableList[i].ShouldRender()))
					{
						viewable.Add(RenderableList[i]);
					}
				}
			}
			
			Matrix transform = ViewContext.Active.GetTransform();
			// RenderMode.ScreenSpace is just "NO_TRANSFORM_NEEDED", so all it needs is an identity transform
			if(mode == RenderMode.All || mode == RenderMode.ScreenSpace)
			{
				// All also draws with identity, so world-space items drawn in an All pass get no
				// camera transform.
				renderer.transform = Matrix.Identity;
			}
			else
			{
				renderer.transform = transform;
			}
			
			// QuickSort is only called with end at least beg, so an empty list is skipped here.
			if(viewable.Count > 0)
				QuickSort (0, viewable.Count-1, viewable);
		
			renderer.ResetStats();
			renderer.Begin(BlendState.AlphaBlend);
			for(int i = 0; i < viewable.Count; i++)
			{
				viewable[i].Render(renderer);
			}
			renderer.End();	
			
			// Cleared again after drawing, so the static list holds no renderable references
			// between frames.
			viewable.Clear();
		}
		
		/// <summary>
		/// Orders by Z ascending, then BlendMode, then FilterMode. Two Sprites are then compared by
		/// TextureID and finally by their bottom edge BoundingBox.Max.Y. Two ParticleSystems are
		/// compared by alpha source blend, texture ID and then Max.Y. Items of different concrete
		/// types that tie on the first three keys compare equal.
		/// </summary>
		private static int RenderableCompare(Renderable a, Renderable b)
		{
			if(a.Z > b.Z)
				return 1;
			if(a.Z < b.Z)
				return -1;
		
			if(a.Z == a.Z)
			{
				if(a.BlendMode > b.BlendMode)
					return 1;
				if(a.BlendMode < b.BlendMode)
					return -1;
				
				if(a.FilterMode > b.FilterMode)
					return 1;
				if(a.FilterMode < b.FilterMode)
					return -1;
				
				if(a is Sprite && b is Sprite)
				{
					if((a as Sprite).TextureID > (b as Sprite).TextureID)
						return 1;
					if((a as Sprite).TextureID < (b as Sprite).TextureID)
						return -1;
					
					if(a.BoundingBox.Max.Y > b.BoundingBox.Max.Y)
						return 1;
					if(a.BoundingBox.Max.Y < b.BoundingBox.Max.Y)
						return -1;
				}
				else if(a is ParticleSystem && b is ParticleSystem)
				{
					var ap = (a as ParticleSystem);
					var bp = (b as ParticleSystem);
					if(ap.Settings.blendMode.AlphaSourceBlend > bp.Settings.blendMode.AlphaSourceBlend)
						return 1;
					if(ap.Settings.blendMode.AlphaSourceBlend < bp.Settings.blendMode.AlphaSourceBlend)
						return -1;
					
					if(ap.Settings.blendMode.AlphaSourceBlend == bp.Settings.blendMode.AlphaSourceBlend)
					{
						if(ap.Settings.textureID > bp.Settings.textureID)
							return 1;
						if(ap.Settings.textureID < bp.Settings.textureID)
							return -1;
					
						if(a.BoundingBox.Max.Y > b.BoundingBox.Max.Y)
							return 1;
						if(a.BoundingBox.Max.Y < b.BoundingBox.Max.Y)
							return -1;
					}
				}			
			}
			return 0;
		}
		
		/// <summary>
		/// Partitions input[begPoint..endPoint] around its first element. m walks right over items
		/// the pivot is not less than, n walks left over items the pivot is not greater than, and
		/// out-of-place pairs are swapped until the scans cross. The pivot is then swapped into
		/// slot n, and n is returned as its final position.
		/// </summary>
		private static int getPivotPoint(int begPoint, int endPoint, List<Renderable> input)
		{		
			int pivot = begPoint, m = begPoint+1, n = endPoint;
		   while ((m < endPoint) && (RenderableCompare(input[pivot], input[m]) >= 0))
		     m++;
	
		   while ((n > begPoint) && (RenderableCompare(input[pivot], input[n]) <= 0))
		     n--;
	
		   while(m < n) 
		   { 
		     Renderable temp = input[m];
		     input[m] = input[n];
		     input[n] = temp;
		
		     while ((m < endPoint) && (RenderableCompare(input[pivot], input[m]) >= 0))
		       m++;
		
		     while ((n > begPoint) && (RenderableCompare(input[pivot], input[n]) <= 0)) 
		            n--;
		   }

		   if(pivot != n) 
		   { 
		     Renderable temp = input[n];
		     input[n] = input[pivot];
		     input[pivot] = temp;
		   }
		   return n;
		}
		
		
		/// <summary>
		/// Recursive quicksort over the inclusive range beg..end; a one-element range ends the
		/// recursion. The sort is not stable, so items that compare equal may draw in either order.
		/// </summary>
		public static void QuickSort(int beg, int end, List<Renderable> input)
		{
			if( end != beg )
			{
				int newPivot = getPivotPoint(beg, end, input);
				if( newPivot > beg )
					QuickSort( beg, newPivot-1, input  );
				if( newPivot < end )
					QuickSort( newPivot+1,  end , input );
			}
		}	
		
	    /// <summary>
	    /// In-place heapsort into ascending order using the same comparison. A max-heap is built by
	    /// sifting each new item up. The root is then repeatedly swapped to the end, and the
	    /// displaced item is sifted down through the shrinking heap.
	    /// </summary>
	    public static void HeapSort(List<Renderable> array)
        {
            int ArrayStart = 0;
            int ArrayLen   = array.Count;
            
            // Build the heap in array so that largest value is at the root
            for(int i=0; i<ArrayLen; i++)
            {
                int cur = i;
                 
                Renderable val = array[ArrayStart+i];
                while(cur>0) 
                {
                    int root = (cur-1)/2;
                    // If the parent is bigger than the child, heap is built, so return
                    if (RenderableCompare(array[ArrayStart+root],val) >= 0)
                        break;
    
                    // Otherwise, shift the parent down, and 
                    // check the next parent up in the next iteration
                    array[ArrayStart+cur] = array[ArrayStart+root];
                    
                    cur = root;
                }
                array[ArrayStart+cur] = val; 
            }        
 
            // Remove highest element from the head, and re-heapify
            for(int j=ArrayLen-1; j>0; j--)
            {
                Renderable tmp = array[ArrayStart+j];
                array[ArrayStart+j] = array[ArrayStart]; // move the root to the end
                int cur=0;      // and re-heapify the head
                // Only indices below j are still in the heap; j and beyond are already sorted.
                while(2*cur+1 < j)
                {
                    // Find biggest of the two children
                    int left = 2*cur+1;
                    int right = left+1;
                    if (right < j)
                    {
                        if (RenderableCompare( array[ArrayStart+left], array[ArrayStart+right] )<0)
                        {
                            if (RenderableCompare(tmp , array[ArrayStart+right] ) > 0) // if bigger than both children, then heap is done, so break
                                break;
                            
                            // move child up and check other levels in the next iteration
                            array[ArrayStart+cur] = array[ArrayStart+right];
                            cur = right;
                        }
                        else
                        {
                                if (RenderableCompare(tmp , array[ArrayStart+left] ) > 0) // if bigger than both children, then heap is done, so break
                                    break;
                                
                                // move child up and check other levels in the next iteration
                                array[ArrayStart+cur] = array[ArrayStart+left];
                                cur = left;
                        }
                    }
                    else
                    {
                                if (RenderableCompare(tmp , array[ArrayStart+left] ) > 0) // if bigger than both children, then heap is done, so break
                                    break;
                                
                                // move child up and check other levels in the next iteration
                                array[ArrayStart+cur] = array[ArrayStart+left];
                                cur = left;
                    }
                }
                array[ArrayStart+cur] = tmp;
            }           
        }
		


	}
}
