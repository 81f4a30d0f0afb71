using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    /// <summary>
    /// Hands out plots: every viewer who joins the stream status gets the first free plot, and a
    /// new district is added when no district has one left.
    /// </summary>
    public class Municipality : Singleton<Municipality>
    {
        private Dictionary<Viewer, DevelopablePlot> viewerPlots = new Dictionary<Viewer, DevelopablePlot>();

        public int BuildingCount => viewerPlots.Count;

        private void Start()
        {
            Game.Instance.StreamStatus.ViewerJoined += ViewerJoined;
        }

        private void OnDestroy()
        {
            if (Game.Instance != null)
            {
                Game.Instance.StreamStatus.ViewerJoined -= ViewerJoined;
            }
        }

        private void ViewerJoined(Viewer viewer)
        {
            if (HasViewerPlot(viewer))
            {
                return;
            }

            DevelopablePlot plot = FindFreePlot(DistrictManager.Instance.Districts);
            if (plot == null)
            {
                District district = DistrictManager.Instance.AddDistrict();
                plot = FindFreePlot(new[] { district });
            }
            if (plot == null)
            {
                Debug.LogWarning("[Municipality] No free plot for " + viewer.Nickname);
                return;
            }

            plot.Develop(viewer);
            viewerPlots.Add(viewer, plot);
        }

        private DevelopablePlot FindFreePlot(IEnumerable<District> districts)
        {
            return districts.SelectMany(district => district.Plots).FirstOrDefault(plot => !plot.IsDeveloped);
        }

        /// <summary>
        /// A new list of the plots that have an owner.
        /// </summary>
        public List<DevelopablePlot> GetViewerPlots()
        {
            return viewerPlots.Values.ToList();
        }

        public bool GetViewerPlot(Viewer viewer, out DevelopablePlot plot)
        {
            plot = null;
            return viewer != null && viewerPlots.TryGetValue(viewer, out plot);
        }

        /// <summary>
        /// Case-insensitive, like the character lookup by nickname.
        /// </summary>
        public bool GetViewerPlot(string nickname, out DevelopablePlot plot)
        {
            Viewer viewer = viewerPlots.Keys.FirstOrDefault(x => string.Equals(x.Nickname, nickname, System.StringComparison.OrdinalIgnoreCase));
            return GetViewerPlot(viewer, out plot);
        }

        /// <summary>
        /// Any plot of the town, developed or not.
        /// </summary>
        public bool GetRandomPlot(out DevelopablePlot plot)
        {
            DevelopablePlot[] plots = DistrictManager.Instance.Districts.SelectMany(district => district.Plots).ToArray();
            plot = plots.Length > 0 ? plots[Random.Range(0, plots.Length)] : null;
            return plot != null;
        }

        public bool GetViewer(DevelopablePlot plot, out Viewer viewer)
        {
            viewer = plot != null && plot.IsDeveloped ? plot.Building.Owner : null;
            return viewer != null;
        }

        public bool HasViewerPlot(Viewer viewer)
        {
            return GetViewerPlot(viewer, out _);
        }
    }
}
