/*
 * Shows one message in a Markdown viewer and handles its actions. The constructor subscribes to
 * the view model's delete and visit-link events, stores the list page to return to, builds the
 * Markdown pipeline after the XAML exists, and binds the page to itself. Both ways of opening a
 * link, the view model's Url and the hyperlink command's parameter, go through TryGetWebLink, so
 * only absolute http or https addresses reach Process.Start, and launch errors are swallowed.
 * Deleting the message and pressing back both slide back to the stored list page. Loading the page
 * marks the message as read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Markdig;
using Markdig.Wpf;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using CalmeRel.Extensions;
using CalmeRel.Models.ViewModels;
using CalmeRel.Services;
using Microsoft.Extensions.DependencyInjection;

namespace CalmeRel.Views.Pages
{
  public partial class MessagePage : UserControl
  {
        private readonly IMessageService _messageService;
        /// <summary>
        /// The list page this page was opened from; Back slides to this same instance, so the list
        /// keeps its state.
        /// </summary>
        MessagesPage? _messagesPage;

        public MessageViewModel Message { get; set; }
        public ICommand DeleteCommand { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public MessagePage(MessageViewModel messageViewModel, MessagesPage messagesPage)
        {
            _messageService = App.ServiceProvider.GetService<IMessageService>()!;
            // Delete and visit-link are raised by the view model's commands and handled here, so
            // the view model needs no knowledge of navigation.
            messageViewModel.OnDeleteCommandExecuted += MessageViewModel_OnDeleteCommandExecuted;
            messageViewModel.OnVisitLinkCommandExecuted += MessageViewModel_OnVisitLinkCommandExecuted;
            _messagesPage = messagesPage;
            Message = messageViewModel;
            InitializeComponent();
            var pipelineBuilder = new Markdig.MarkdownPipelineBuilder();
            pipelineBuilder.DocumentProcessed += PipelineBuilder_DocumentProcessed; // xaml is initialized before pipeline so it won't be able to access this particular event listener
            
            Viewer.Pipeline = pipelineBuilder
                .UseSupportedExtensions() // this doesn't use advanced extensions which includes incompatible features with the viewer like code blocks and math expressions for now
                .UseSoftlineBreakAsHardlineBreak() //https://github.com/xoofx/markdig#activate-hard-links-for-newlines-linebreak-softlinebreak
                .Build();

            this.DataContext = this;
        }

        private void PipelineBuilder_DocumentProcessed(MarkdownDocument document)
        {
        }

        private void MessageViewModel_OnVisitLinkCommandExecuted(MessageViewModel messageViewModel)
        {
            try
            {
                if (!TryGetWebLink(messageViewModel.Url, out var uri))
                    return;
                // Any exception from starting the browser is caught below and dropped.
                System.Diagnostics.Process.Start(uri!.AbsoluteUri);
            }
            catch
            {
                // ignored
            }
        }

        private void MessageViewModel_OnDeleteCommandExecuted(MessageViewModel messageViewModel)
        {
            Back();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {         
            Back();
        }

        /// <summary>
        /// Async void lets both synchronous callers start the slide without waiting for it.
        /// </summary>
        private async void Back() {
            await MainWindow.SlideViewAsync(_messagesPage);
        }

        private void Viewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
        }

        private void BtnVisitLink_Click(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is set on load, so merely opening the page counts as reading the message.
            Message.IsRead = true;
        }

        private void OpenHyperlink(object sender, ExecutedRoutedEventArgs e)
        {
            // ToString runs before the try block, so a null command parameter throws here rather
            // than being ignored.
            var url = e.Parameter.ToString()!;
            try
            {
                if (!TryGetWebLink(url, out var uri))
                    return;
                Process.Start(uri!.AbsoluteUri);
            }
            catch
            {
                // ignored
            }
        }

        private static bool TryGetWebLink(string? url, out Uri? uri)
        {
            // Both parts must hold: a relative path fails TryCreate, and an absolute mailto: or
            // file: URI parses but fails the scheme test, so both return false.
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Depth-first, parent before children, over the logical tree rather than the visual one.
        /// </summary>
        public static IEnumerable<DependencyObject> GetLogicalDescendants(DependencyObject root)
        {
            // OfType drops children that are not DependencyObjects, such as plain strings that
            // LogicalTreeHelper returns for text content.
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                yield return child;

                // Each level nests another iterator, so cost per item grows with the tree's depth.
                foreach (var descendant in GetLogicalDescendants(child))
                    yield return descendant;
            }
        }

        
        
    }
}
