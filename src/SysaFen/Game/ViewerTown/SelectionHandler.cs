/*
 * Keeps one selected character with its plot, and one hovered character or plot, and switches
 * their highlight through the CharacterSelection and BuildingSelection components on their
 * children. Selecting a character also selects the plot that Municipality links to its viewer.
 * Selecting a plot also selects the character of that plot's viewer, so the two light up together.
 * Hover never restyles an element that is currently selected, and every new hover or selection
 * first clears the previous one.
 */
using UnityEngine;

namespace SysaFen.Game.ViewerTown
{
    public class SelectionHandler : Singleton<SelectionHandler>
    {
        /// <summary>
        /// Selected pair. Either may be null when a lookup for the linked viewer, plot or character
        /// fails.
        /// </summary>
        CharacterSelection currentCharacter;
        BuildingSelection currentPlot;

        /// <summary>
        /// Hovered pair, tracked apart from the selection so that clearing a hover leaves the
        /// selection's look alone.
        /// </summary>
        CharacterSelection currentHoveredCharacter;
        BuildingSelection currentHoveredPlot;

        /// <summary>
        /// The plot is looked up only for a character that has a Viewer.
        /// </summary>
        public void Select(CharacterManager character)
        {
            UnselectCurrent();

            currentCharacter = character.GetComponentInChildren<CharacterSelection>();
            currentCharacter?.Select();

            if (character.Viewer != null)
            {
                if (Municipality.Instance.GetViewerPlot(character.Viewer, out var plot))
                {
                    currentPlot = plot.GetComponentInChildren<BuildingSelection>();
                    currentPlot?.Select();
                }
            }
        }

        public void Select(DevelopablePlot plot)
        {
            UnselectCurrent();

            // The character is found in two steps: from plot to viewer through Municipality, then
            // from viewer to character through SocietyManagement. If either lookup fails, only the
            // plot is selected.
            if (Municipality.Instance.GetViewer(plot, out var viewer) && SocietyManagement.Instance.GetCharacterManager(viewer, out var character))
            {
                currentCharacter = character.GetComponentInChildren<CharacterSelection>();
                currentCharacter?.Select();
            }

            currentPlot = plot.GetComponentInChildren<BuildingSelection>();
            currentPlot?.Select();
        }

        /// <summary>
        /// The optional plot lets hovering a character also mark a building. Hover(plot, character)
        /// does the same with the roles swapped.
        /// </summary>
        public void Hover(CharacterManager character, DevelopablePlot plot = null)
        {
            UnhoverCurrent();

            var charSelect = character.GetComponentInChildren<CharacterSelection>();
            if (charSelect != currentCharacter)
            {
                currentHoveredCharacter = charSelect;
                currentHoveredCharacter.Hover();
            }

            if (plot != null)
            {
                var buildingSelect = plot.GetComponentInChildren<BuildingSelection>();
                if (buildingSelect != currentPlot)
                {
                    currentHoveredPlot = buildingSelect;
                    currentHoveredPlot.Hover();
                }
            }
        }

        public void Hover(DevelopablePlot plot, CharacterManager character = null)
        {
            UnhoverCurrent();

            var buildingSelect = plot.GetComponentInChildren<BuildingSelection>();
            if (buildingSelect != currentPlot)
            {
                currentHoveredPlot = buildingSelect;
                currentHoveredPlot.Hover();
            }

            if (character != null)
            {
                var charSelect = character.GetComponentInChildren<CharacterSelection>();
                if (charSelect != currentCharacter)
                {
                    currentHoveredCharacter = charSelect;
                    currentHoveredCharacter.Hover();
                }
            }
        }

        /// <summary>
        /// Hover looks are cleared with Unselect, which returns the hovered element to its plain
        /// state.
        /// </summary>
        void UnhoverCurrent()
        {
            // A hovered element that was selected since keeps its selected look.
            if (currentHoveredCharacter != currentCharacter) currentHoveredCharacter?.Unselect();
            if (currentHoveredPlot != currentPlot) currentHoveredPlot?.Unselect();

            currentHoveredCharacter = null;
            currentHoveredPlot = null;
        }

        public void UnselectCurrent()
        {
            currentCharacter?.Unselect();
            currentPlot?.Unselect();

            currentCharacter = null;
            currentPlot = null;
        }
    }
}
