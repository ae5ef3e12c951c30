/*
 * Caches bitmaps rendered from RenderingNode objects, keyed by node and then by pixel Size, so
 * repeat requests reuse one GdiRenderer result. Instance lazily creates a shared manager, whose
 * constructor queues an endless thread-pool loop that every ten seconds drops sizes unused for
 * over ten minutes, then nodes left empty. RenderNoSourceCopy, ClearCache and that loop all share
 * the _SyncDictionary lock.
 */
using System;
using System.Collections.Generic;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;
using System.Drawing;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using System.Threading;

namespace Valvavel.Core.Presentation.VectorGraphics.SvgComponents
{
    internal class BitmapManager
    {
        #region Fields

        /// <summary>
        /// Volatile so the unlocked null check in Instance sees a fully constructed manager.
        /// </summary>
        private static volatile BitmapManager _Instance;
        private GdiRenderer _Renderer = null;

        /// <summary>
        /// Outer key is the node; each BitmapDictionary maps a requested Size to its bitmap and
        /// last-use time.
        /// </summary>
        private Dictionary<RenderingNode, BitmapDictionary> _DictionaryCache = new Dictionary<RenderingNode, BitmapDictionary>();
        private static object _SyncRoot = new object();
        private static object _SyncDictionary = new object();

        #endregion

        #region Constructors

        public BitmapManager()
        {
            // Every constructed manager queues its own cleanup loop, which has no exit condition.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ClearCacheThread), this);
        }

        #endregion

        #region Properties

        public GdiRenderer Renderer
        {
            get
            { 
                if (_Renderer == null)
                    _Renderer = new GdiRenderer();
                return _Renderer; 
            }
            set { _Renderer = value; }
        }

        #endregion

        #region Methods

        public void ClearCache()
        {
            lock (_SyncDictionary)
            {
                _DictionaryCache.Clear();
            }
        }

        /// <summary>
        /// On a hit the last-use time is refreshed; on a miss the bitmap is rendered and stored,
        /// all inside the lock.
        /// </summary>
        public Bitmap RenderNoSourceCopy(RenderingNode node, Size size)
        {

            Bitmap bmp = null;
            lock (_SyncDictionary)
            {
                if (_DictionaryCache.ContainsKey(node))
                {
                    BitmapDictionary theSizeDictionary = _DictionaryCache[node];
                    if (theSizeDictionary.ContainsKey(size))
                    {
                        BitmapData theBitmapData = theSizeDictionary[size];
                        bmp = theBitmapData.Bitmap;
                        theBitmapData.DateTimeLastUsed = DateTime.Now;
                    }

                }
                else
                {
                    // A new node gets an empty size map so the store after rendering can index it
                    // directly.
                    _DictionaryCache[node] = new BitmapDictionary();
                }

                if (bmp == null)
                {
                    // Using the Renderer property here creates _Renderer before the next line
                    // reads the field; a 200x100 request gives view box (0, 0, 200, 100).
                    Renderer.CurrentViewBox = new RectangleF(0, 0, size.Width, size.Height);
                    bmp = _Renderer.RenderNoSourceCopy(node, RectangleF.Empty);

                    _DictionaryCache[node][size] = new BitmapData(bmp, DateTime.Now);
                }
            }
            return bmp;
        }

        private static void ClearCacheThread(object ob)
        {
            BitmapManager theManager = (BitmapManager)ob;
            List<Size> theSizesToRemove = new List<Size>();
            List<RenderingNode> theNodesToRemove = new List<RenderingNode>();
            while (true)
            {
                DateTime theCurrentDatetime = DateTime.Now;
                // Entries last used before this cutoff go: one used eleven minutes ago is removed,
                // one used nine minutes ago stays.
                DateTime theCriticalDateTime = theCurrentDatetime.AddMinutes(-10);

                lock (_SyncDictionary)
                {
                    foreach (KeyValuePair<RenderingNode, BitmapDictionary> kvp in theManager._DictionaryCache)
                    {
                        foreach (KeyValuePair<Size, BitmapData> kvp2 in kvp.Value)
                        {
                            if (kvp2.Value.DateTimeLastUsed < theCriticalDateTime)
                            {
                                // Keys are removed after enumeration because changing a Dictionary
                                // while enumerating it throws.
                                theSizesToRemove.Add(kvp2.Key);
                            }
                        }
                        if (theSizesToRemove.Count > 0)
                        {
                            foreach (Size theKeyToRemove in theSizesToRemove)
                            {
                                kvp.Value.Remove(theKeyToRemove);
                            }
                            theSizesToRemove.Clear();
                        }

                        if (kvp.Value.Count == 0)
                        {
                            theNodesToRemove.Add(kvp.Key);
                        }
                    }

                    if (theNodesToRemove.Count > 0)
                    {
                        foreach (RenderingNode theNode in theNodesToRemove)
                        {
                            theManager._DictionaryCache.Remove(theNode);
                        }
                        theNodesToRemove.Clear();
                    }
                }

                // Sleeps outside the lock so callers are not blocked between passes.
                Thread.Sleep(10*1000);
            }
 
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// The lock is taken only while no instance exists; the inner check stops two racing
        /// threads from both creating one.
        /// </summary>
        public static BitmapManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_SyncRoot)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new BitmapManager();
                        }
                    }
                }
                return _Instance; 
            }
        }

        #endregion

    }

    internal class BitmapDictionary : Dictionary<Size, BitmapData>
    { 
    }

    /// <summary>
    /// Mutable pair of a bitmap and the time it was last returned, checked by the cleanup loop.
    /// </summary>
    internal class BitmapData
    {
        public BitmapData(Bitmap bitmap, DateTime dateTimeLastUsed)
        {
            Bitmap = bitmap;
            DateTimeLastUsed = dateTimeLastUsed;
        }

        public Bitmap Bitmap;
        public DateTime DateTimeLastUsed;
    }
}
