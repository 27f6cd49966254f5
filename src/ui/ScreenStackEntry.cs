/*
 * Bundles one stacked screen with its serialized state, its config object and a back-button
 * callback.
 */
using System;

namespace aldetor.ui {

    /////////////////////////////////////
    // ScreenStackEntry 
    /////////////////////////////////////

    public class ScreenStackEntry {
        public IScreen screen;
        public SerializableData serializedData;
        public object config;
        public Action backButtonCallback;
    }
}
