/*
 * Tracks loading progress toward a settable target; FinishLoading ends it.
 */
using UnityEngine;

namespace Mineria.GUI {

    public interface ILoadingProgress {

        void FinishLoading();

        float Target {
            get; set;
        }

        float Progress {
            get; set;
        }
    }

}
