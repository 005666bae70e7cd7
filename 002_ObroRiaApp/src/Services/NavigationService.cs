/*
 * Drives page navigation inside a named WPF Frame: page types are registered under string keys,
 * and each forward navigation creates a new page through its parameterless constructor, hands the
 * parameter to its view model and navigates the frame with animation arguments. The view model
 * being left is pushed on a stack, and GoBack and PopToRoot pop it to rebuild a page around that
 * same view model. Frame work runs through the application dispatcher, in the main window or the
 * first open window of a configured type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Views;
using ObroRia.App.Behaviours;
using ObroRia.App.Extensions;
using ObroRia.App.Util;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Services
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Registered page types by key; back navigation also reads it, keyed by a view model's
        /// full type name.
        /// </summary>
        private readonly Dictionary<string, Type> _pages;
        /// <summary>
        /// View models of pages left by forward navigation, most recent on top; pages are
        /// re-created on the way back.
        /// </summary>
        private readonly Stack<ViewModelBase> _navigationStack;
        /// <summary>
        /// View model of the shown page, null until the first successful navigation; CurrentPageKey
        /// derives from it.
        /// </summary>
        private ViewModelBase _currentPage;
        private readonly string _frameName;
        /// <summary>
        /// When null, GetWindow uses the application's main window.
        /// </summary>
        private readonly Type _windowType;

        public string CurrentPageKey => _currentPage?.GetType().FullName;

        public NavigationService()
            : this("MainFrame")
        {
        }

        public NavigationService(string targetFrame)
        {
            _pages = new Dictionary<string, Type>();
            _navigationStack = new Stack<ViewModelBase>();
            _frameName = targetFrame;
        }

        public NavigationService(string targetFrame, Type targetWindow)
            : this(targetFrame)
        {
            _windowType = targetWindow;
        }

        public void GoBack()
        {
            if (_navigationStack.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    _currentPage = _navigationStack.Pop();
                    // The page type is found by the popped view model's full type name, so only
                    // pages registered under that name can be returned to; another name throws
                    // KeyNotFoundException. The restored view model becomes DataContext without
                    // OnNavigatedTo being called again.
                    var page = (Page)Activator.CreateInstance(_pages[_currentPage.GetType().FullName]);
                    page.DataContext = _currentPage;
                    var window = GetWindow();
                    if (WPFHelper.GetDescendentFromName(window, _frameName) is Frame rootFrame)
                    {
                        var oldContent = rootFrame.Content as DependencyObject;
                        // Mirrors the forward rule with roles swapped: the incoming page can
                        // suppress the animation, otherwise the outgoing content's animation is
                        // used, and with no outgoing content there is none.
                        var animation = Transition.GetSuppressAnimation(page)
                            ? AnimationType.None
                            : oldContent is null ? AnimationType.None : Transition.GetAnimation(oldContent);
                        if (animation != AnimationType.None)
                        {
                            rootFrame.SnapshotFrame();
                        }

                        rootFrame.Navigate(page, new NavigationArgs(animation, NavigationDirection.Back));
                    }
                });
            }
        }

        public void PopToRoot()
        {
            // Example: with A, B, C stacked (C on top), this pops C and B, then GoBack pops A and
            // shows it, leaving the stack empty; an empty stack does nothing.
            while (_navigationStack.Count > 1)
            {
                _navigationStack.Pop();
            }

            GoBack();
        }

        /// <summary>
        /// Binds specified <see cref="Type"/> of <param name="pageType" /> to its <param name="key" />.
        /// <remarks>
        /// Should be called once with bound page type and key for each page registered in application.
        /// </remarks>
        /// </summary>
        /// <param name="key">Page key</param>
        /// <param name="pageType">Type of page.</param>
        /// <exception cref="ArgumentException">Thrown when pageType argument does not derive from <see cref="Page"/></exception>
        public void Configure(string key, Type pageType)
        {
            // Checked before the lock, so an invalid type never enters the table.
            if (pageType.GetConstructor(Type.EmptyTypes) == null || !pageType.IsSubclassOf(typeof(Page)))
            {
                throw new ArgumentException(
                    "Argument must derive from System.Windows.Controls.Page and provide a constructor with 0 arguments",
                    nameof(pageType));
            }

            lock (_pages)
            {
                // A key registered twice keeps the later type.
                if (_pages.ContainsKey(key))
                {
                    _pages[key] = pageType;
                }
                else
                {
                    _pages.Add(key, pageType);
                }
            }
        }

        public void Configure(List<Tuple<string, Type>> entries)
        {
            foreach (var entry in entries)
            {
                Configure(entry.Item1, entry.Item2);
            }
        }

        public void Configure(List<(string, Type)> entries)
        {
            foreach (var (key, type) in entries)
            {
                Configure(key, type);
            }
        }

        public void NavigateTo(string pageKey)
        {
            NavigateTo(pageKey, null);
        }

        public void NavigateTo(string pageKey, object parameter)
        {
            NavigateInternal(pageKey, true, parameter);
        }

        private void NavigateInternal(string pageKey, bool addToStack, object parameter)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                lock (_pages)
                {
                    if (!_pages.ContainsKey(pageKey))
                    {
                        throw new ArgumentException($"No such page: {pageKey}", nameof(pageKey));
                    }

                    var window = GetWindow();
                    // If no window or frame is found, the call returns without creating a page or
                    // touching the stack.
                    if (window != null && WPFHelper.GetDescendentFromName(window, _frameName) is Frame rootFrame)
                    {
                        var newPage = (Page)Activator.CreateInstance(_pages[pageKey]);

                        // The view model is whatever the page constructor set as DataContext; it
                        // gets the parameter before the stack changes and before the page is
                        // shown.
                        if (newPage.DataContext is NavigationViewModel viewModelBase)
                        {
                            viewModelBase.OnNavigatedTo(this, parameter);
                        }

                        var oldContent = rootFrame.Content as DependencyObject;
                        // Nothing is pushed on the first navigation, since no view model is
                        // current yet.
                        if (addToStack && _currentPage != null)
                        {
                            _navigationStack.Push(_currentPage);
                        }

                        // A DataContext that is not a ViewModelBase makes this cast throw; a null
                        // one leaves _currentPage null, so the next navigation pushes nothing.
                        _currentPage = (ViewModelBase)newPage.DataContext;
                        // The outgoing page can suppress the transition; otherwise the incoming
                        // page chooses it.
                        var animation = oldContent != null && Transition.GetSuppressAnimation(oldContent)
                                            ? AnimationType.None
                                            : Transition.GetAnimation(newPage);
                        if (animation != AnimationType.None)
                        {
                            // Called before Navigate, so the snapshot is taken while the outgoing
                            // content is still in the frame.
                            rootFrame.SnapshotFrame();
                        }

                        rootFrame.Navigate(newPage,
                            new NavigationArgs(animation,
                                NavigationDirection.Forward));
                    }
                }
            });
        }

        private Window GetWindow()
        {
            if (_windowType == null)
            {
                return Application.Current.MainWindow;
            }

            foreach (Window wnd in Application.Current.Windows)
            {
                // Matches the exact runtime type, so subclasses of _windowType are skipped; the
                // first match in Application.Windows wins.
                if (wnd.GetType() == _windowType)
                {
                    return wnd;
                }
            }

            return null;
        }
    }
}
