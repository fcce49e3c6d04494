/*
 * Extension methods over Office custom task pane collections that find the pane hosting a side bar
 * for a window, fetch its controller, add a pane for a controller, and drop panes whose controller
 * fails validation. Every window lookup goes through GetTaskPaneWithSideBar, which matches by
 * window reference and returns null on any failure. A per-thread flag set by ValidateEnabled can
 * switch Validate off for the calling thread. AddNewController replaces any existing pane for the
 * same window and copies later resizes back into the shared style width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Tools;


namespace AbstractNorlaniaAddIn {
    public static class CustomTaskPaneExtensions {
        /// <summary>
        /// Each thread starts with validation on, so turning it off on one thread leaves other
        /// threads unaffected.
        /// </summary>
        private static readonly ThreadLocal<bool> enabled = new ThreadLocal<bool>(() => true);

        public static void ValidateEnabled(this CustomTaskPaneCollection customTaskPanes, bool enabled) {
            if (Log.IsTrace) {
                Log.Trace("Validating customTaskPanes" + enabled);
            }

            CustomTaskPaneExtensions.enabled.Value = enabled;
        }

        /// <summary>
        /// A validator reports a bad window by throwing; the returned string is only written to the
        /// trace log.
        /// </summary>
        public delegate string IWindowValidator(object window);

        public static void Validate(this CustomTaskPaneCollection customTaskPanes, IWindowValidator validator) {
            if (!Log.CodeCoverageRun) {
                if (!enabled.Value) {
                    if (Log.IsTrace) {
                        Log.Trace("Skipping validation of task panes");
                    }

                    return;
                }

                // Taking a copy first lets the loop remove panes from the collection while it
                // walks the copy.
                var panes = customTaskPanes.ToArray();

                if (Log.IsTrace) {
                    Log.Trace("got " + panes.Length + " custom task panes");
                }

                foreach (var pane in panes) {
                    SafeAction.Run(() => {
                        if (Log.CodeCoverageRun) {
                            return;
                        }
                        // Panes whose control is not a SideBarControl are never checked and so are
                        // always kept.
                        if (!(pane.Control is SideBarControl sideBarControl)) {
                            return;
                        }

                        try {
                            string resultWindowId = validator(sideBarControl.Controller.Window);

                            if (Log.IsTrace) {
                                Log.Trace("window " + pane + " had controller " + sideBarControl.Controller.DebugId + " had controller " +
                                          resultWindowId);
                            }
                        } catch (Exception e) {
                            // Any exception from the validator, or from reading the controller or
                            // its window, removes the pane.
                            Log.Debug("Removing Pane: " + e.Message);

                            customTaskPanes.Remove(pane);
                        }
                    });
                }
            }
        }

        public static CustomTaskPane GetTaskPaneWithSideBar(this CustomTaskPaneCollection customTaskPanes, object window) {
            if (window == null) {
                return null;
            }

            CustomTaskPane retVal = null;
            try {
                // First throws when nothing matches; the catch turns that into a null result. A pane
                // whose controller cannot be read is skipped. Windows are matched by reference.
                retVal = customTaskPanes.First(x => {
                    try {
                        return x != null && (x.Control is ISideBar) && (x.Control as ISideBar).Controller.Window == window;
                    } catch (Exception) {
                        return false;
                    }
                });
            } catch (Exception) {
            }

            return retVal;
        }

        public static ISideBar GetSideBar(this CustomTaskPaneCollection customTaskPanes, object window) {
            CustomTaskPane pane = customTaskPanes.GetTaskPaneWithSideBar(window);

            if (pane == null) {
                return null;
            }

            return pane.Control as ISideBar;
        }

        public static T GetSideBarController<T>(this CustomTaskPaneCollection customTaskPanes, object window) where T : IAddIn {
            ISideBar sideBar = customTaskPanes.GetSideBar(window);

            // Yields default(T), null for a reference type, both when no side bar exists and when
            // its controller is of another type.
            return sideBar == null ? default(T) : (sideBar.Controller is T controller ? controller : default(T));
        }


        public static CustomTaskPane AddNewController(this CustomTaskPaneCollection customTaskPanes, IAddIn controller, CustomTaskPaneStyle style) {
            // Removing the window's old pane first means a second call for the same window
            // replaces the pane rather than stacking another one.
            CustomTaskPane oldPane = customTaskPanes.GetTaskPaneWithSideBar(controller.Window);

            if (oldPane != null) {
                customTaskPanes.Remove(oldPane);
            }

            int width = style.Width;

            var sideBar = controller.SideBar;

            if (Log.IsDebug) {
                Log.Debug("Add Controller " + controller.DebugId + " with width " + width);
            }

            CustomTaskPane newPane = customTaskPanes.Add(sideBar.UserControl, sideBar.Name, controller.Window);
            newPane.Visible = true;

            // Only widths strictly between 100 and 10000 are applied: a stored 100 is ignored
            // while 101 is used. If setting the width throws, the pane keeps its default width.
            if (width is > 100 and < 10000) {
                try {
                    newPane.Width = width;
                } catch (Exception) {
                }
            }

            // Writing the user's width back into the style means a later AddNewController with the
            // same style opens at that width, under the same range check.
            sideBar.UserControl.Resize += (c, _) => {
                int width = sideBar.UserControl.Width;

                if (width is > 100 and < 10000) {
                    if (Log.IsDebug) {
                        Log.Debug("setting width = " + width);
                    }

                    style.Width = width;
                }
            };

            return newPane;
        }


        public static ISideBar GetSideBar(this CustomTaskPane pane) {
            return pane.Control as ISideBar;
        }

        /// <summary>
        /// Does the same as the collection overload but starts from a pane already in hand, so no
        /// window lookup is needed.
        /// </summary>
        public static T GetSideBarController<T>(this CustomTaskPane pane) where T : IAddIn {
            ISideBar sideBar = pane.GetSideBar();

            return sideBar == null ? default(T) : (sideBar.Controller is T controller ? controller : default(T));
        }
    }
}
