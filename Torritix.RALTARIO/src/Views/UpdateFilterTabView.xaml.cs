/*
 * Keeps newly expanded filter sections visible inside the scroll viewer `scrollView`. The
 * criticality, device and update-type expanders all report to one handler. When an expander opens,
 * the handler takes the last child of its content panel and asks `IsOutsideViewport` whether that
 * child's bottom-right corner lies beyond the viewport. If it does, `ScrollToElement` moves the
 * vertical offset just far enough to bring the child's bottom edge into view. Each step catches
 * and logs its own exceptions, so a failed check or scroll leaves the view where it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torritix.Obviria.Logger;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for UpdateFilterTabView.xaml
    /// </summary>
    public partial class UpdateFilterTabView : UserControl
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof (UpdateFilterTabView));

        public UpdateFilterTabView()
        {
            InitializeComponent();
            // Expanded and Collapsed share one handler, and the handler itself ignores collapses.
            expandCriticality.Expanded += Expander_Changed;
            expandCriticality.Collapsed += Expander_Changed;
            expandDevice.Expanded += Expander_Changed;
            expandDevice.Collapsed += Expander_Changed;
            expandUpdateType.Expanded += Expander_Changed;
            expandUpdateType.Collapsed += Expander_Changed;
        }

        /// <summary>
        /// Scroll-view bring element in 
        /// </summary>
        private void Expander_Changed(object sender, RoutedEventArgs e)
        {
            var expander = sender as Expander;
            try
            {
                if (expander != null && expander.IsExpanded)
                {
                    // Only expanders whose content is a Panel are handled, because the scroll
                    // target is the panel's last child.
                    if (expander.Content is Panel panel)
                    {
                        // An empty panel gives index -1 here, which throws. The catch below then
                        // logs it with the expander's name and state.
                        UIElement uiElement = panel.Children[panel.Children.Count - 1];
                        if (IsOutsideViewport(uiElement))
                        {
                            ScrollToElement(uiElement);
                        }
                    }
                }


            }
            catch(Exception ex)
            {
                if (expander != null)
                {
                    if (!string.IsNullOrEmpty(expander.Name))
                    {
                        ex.Data.Add("Element", expander.Name);
                    }
                    ex.Data.Add("IsExpanded", expander.IsExpanded.ToString());
                }
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Check if expanded control is in viewport 
        /// </summary>
        private bool IsOutsideViewport(UIElement uiElement)
        {
            try
            {

                if (uiElement is FrameworkElement element)
                {
                    // Maps the element's bottom-right corner into scrollView coordinates, so it
                    // can be compared with a viewport rectangle that starts at (0,0).
                    Point bottomRightVector = element.TransformToAncestor(scrollView).Transform(new Point(element.ActualWidth, element.ActualHeight));
                    var viewPort = new Rect(new Point(0, 0), scrollView.RenderSize);
                    // The union only grows when the corner falls outside the viewport. With a
                    // 300x200 viewport, a corner at (150,260) gives a 300x260 union, the sizes
                    // differ, and the method returns true.
                    var viewPortExpander = Rect.Union(viewPort, bottomRightVector);
                    return viewPortExpander.Size != viewPort.Size;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
            // Non-FrameworkElement input and failed transforms both land here, so no scroll is
            // attempted.
            return false;
        }

        /// <summary>
        /// Scrolls to visible element
        /// </summary>
        private void ScrollToElement(UIElement uiElement)
        {
            var frameworkElement = uiElement as FrameworkElement;
            try
            {
                if (frameworkElement != null)
                {
                    var uiPosition = frameworkElement.TransformToVisual(scrollView).Transform(new Point(frameworkElement.Margin.Left, frameworkElement.Margin.Top));
                    var expanderSize = new Rect(uiPosition, frameworkElement.RenderSize);
                       
                    // This shifts the offset by the amount the element's bottom overshoots the
                    // viewport. With offset 100, bottom 260 and viewport height 200, the new
                    // offset is 160, which puts the bottom edge level with the viewport's lower
                    // edge.
                    var scrollToOffset = scrollView.VerticalOffset + (expanderSize.Bottom - scrollView.ViewportHeight);
                    // Negative offsets are clamped to 0.
                    scrollView.ScrollToVerticalOffset(scrollToOffset < 0 ? 0 : scrollToOffset);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }
    }
}
