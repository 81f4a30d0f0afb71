using System;
using System.Collections.Generic;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Lays district prefabs out on a grid. The first district sits on cell (0, 0); each new one
    /// takes the free cell next to the town that is closest to the first.
    /// </summary>
    public class DistrictManager : Singleton<DistrictManager>
    {
        [SerializeField]
        private District districtPrefab;

        /// <summary>
        /// Kept in the order the districts were added.
        /// </summary>
        private List<District> districts = new List<District>();
        private Dictionary<Int2, District> grid = new Dictionary<Int2, District>();

        public bool IsInitialized { get; private set; }
        public int NumDistricts => districts.Count;
        public IEnumerable<District> Districts => districts;

        public event Action OnInitialized = () => { };
        public event Action OnNewDistrict = () => { };

        private void Start()
        {
            // A viewer may already have needed a district before this Start.
            if (districts.Count == 0)
            {
                AddDistrict();
            }
            IsInitialized = true;
            OnInitialized();
        }

        public District GetFirstDistrict()
        {
            return districts.Count > 0 ? districts[0] : null;
        }

        public District GetDistrict(Int2 cell)
        {
            grid.TryGetValue(cell, out District district);
            return district;
        }

        /// <summary>
        /// The smallest and largest occupied cell on each axis.
        /// </summary>
        public (Int2 min, Int2 max) GetGridDimensions()
        {
            int minX = 0, minY = 0, maxX = 0, maxY = 0;
            for (int i = 0; i < districts.Count; i++)
            {
                Int2 cell = districts[i].Cell;
                minX = i == 0 ? cell.x : Mathf.Min(minX, cell.x);
                minY = i == 0 ? cell.y : Mathf.Min(minY, cell.y);
                maxX = i == 0 ? cell.x : Mathf.Max(maxX, cell.x);
                maxY = i == 0 ? cell.y : Mathf.Max(maxY, cell.y);
            }
            return (new Int2(minX, minY), new Int2(maxX, maxY));
        }

        public District AddDistrict()
        {
            Int2 cell = FindFreeCell();
            District district = Instantiate(districtPrefab, transform);
            district.Initialize(cell);
            districts.Add(district);
            grid.Add(cell, district);

            Debug.Log("[DistrictManager] New district at " + cell);
            AudioManager.Instance.Play(Sound.SFX.NewDistrict);
            OnNewDistrict();
            return district;
        }

        /// <summary>
        /// Among the empty cells beside existing districts, the one nearest to cell (0, 0); on a
        /// tie, the one found first.
        /// </summary>
        private Int2 FindFreeCell()
        {
            Int2 best = new Int2(0, 0);
            if (districts.Count == 0)
            {
                return best;
            }

            int bestDistance = int.MaxValue;
            Int2[] directions = { Int2.forward, Int2.right, Int2.back, Int2.left };
            foreach (District district in districts)
            {
                foreach (Int2 direction in directions)
                {
                    Int2 cell = district.Cell + direction;
                    int distance = cell.x * cell.x + cell.y * cell.y;
                    if (!grid.ContainsKey(cell) && distance < bestDistance)
                    {
                        best = cell;
                        bestDistance = distance;
                    }
                }
            }
            return best;
        }
    }
}
