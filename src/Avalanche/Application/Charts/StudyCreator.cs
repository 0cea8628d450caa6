using System.Collections;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace Avalanche.Application.Charts {

    /// <summary>
    /// Creates one or more configured study layers for a chart.
    /// </summary>
    public interface StudyCreator {

        /// <summary>
        /// Internal name without spaces, containing only Roman letters, digits and underscore.
        /// </summary>
        string GetUniqueName ();

        /// <summary>
        /// Description to show on menu/toolbar button mouseover/status bar.
        /// </summary>
        string GetDescription ();

        /// <summary>
        /// Description to show on menu/toolbar button mouseover/status bar,
        /// after substituting any possible dynamic content with actual values via
        /// the given input names dictionary.
        /// </summary>
        string GetDescription (IDictionary inputNames);

        /// <summary>
        /// Contained within the study legend; short name brief like "SD(40)".
        /// </summary>
        string GetShortName ();

        /// <summary>
        /// Encapsulates all the UI data that is provided by the user at run time -
        /// i.e. the study's 'inputs'.
        /// </summary>
        StudyTemplateFields GetFields ();

        /// <summary>
        /// Tells where the new study layers go when a study template is applied.
        /// </summary>
        StudyPlacement2 GetPlacement ();

        /// <summary>
        /// Reports whether the user may enter the study's inputs explicitly.
        /// </summary>
        bool ExplicitInputsAllowed { get; }

        /// <summary>
        /// One or more configured study layers (for GUI usage and possibly also side effects), and/or
        /// throws on invalid parameters or other error. May not be null or empty array.
        /// </summary>
        LayerObject [] CreateStudies (IDictionary parameters, Kit kit, TimeSeriesProperties timeSeriesProperties);
    }

    /// <summary>
    /// Encapsulates placement of one or more new studies in study templates.
    /// </summary>
    public enum StudyPlacement2 {
        /// <summary>
        /// Places every new study over the existing layers.
        /// </summary>
        OverlayAll,
        /// <summary>
        /// Places all new studies in a separate pane.
        /// </summary>
        AllToSeparatePane,
        OverlayAllNewLayers,
        COMMON_PANE = OverlayAll,
        NEW_PANE = AllToSeparatePane,
        NEW_SCALE = OverlayAllNewLayers
    }
}
