using System.Diagnostics;
using System.Reflection;

namespace Typhoon.Windows.Forms;

public class LinkInfo
{
    public string Text { get; set; }
    public string Url { get; set; }
    public int Start { get; set; }
    public int Length { get; set; }
}

/// <summary>
/// Shows text in a WebBrowser control; the form resizes to the rendered height once the document
/// has finished loading.
/// </summary>
public class RichMessageBox : Form
{
    private WebBrowser webBrowser = null!;
    private Button okButton = null!;
    private PictureBox iconPictureBox = null!;

    public RichMessageBox()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The icon argument is never used; the embedded logo always appears instead.
    /// </summary>
    public static DialogResult Show(string title, string richText, MessageBoxIcon icon = MessageBoxIcon.Information)
    {
        using RichMessageBox form = new();

        form.Text = title;
        form.SetRichText(richText);
        form.SetLogo();

        // Use the active form as owner if available, otherwise use null
        Form? parent = Form.ActiveForm;
        // The dialog is owned by the active form when one exists, so CenterFormOnScreen centers
        // over it.
        return parent != null ? form.ShowDialog(parent) : form.ShowDialog();
    }

    public static DialogResult Show(IWin32Window owner, string title, string richText, MessageBoxIcon icon = MessageBoxIcon.Information)
    {
        using RichMessageBox form = new();

        form.Text = title;
        form.SetRichText(richText);
        form.SetLogo();

        return form.ShowDialog(owner);
    }

    private void InitializeComponent()
    {
        webBrowser = new WebBrowser();
        okButton = new Button();
        iconPictureBox = new PictureBox();
        ((System.ComponentModel.ISupportInitialize)iconPictureBox).BeginInit();
        SuspendLayout();

        // WebBrowser
        webBrowser.Location = new Point(85, 12);
        webBrowser.Name = "webBrowser";
        webBrowser.Size = new Size(375, 120);
        webBrowser.TabIndex = 0;
        webBrowser.TabStop = false;
        // Configure WebBrowser for better appearance and safer popup handling
        webBrowser.ScrollBarsEnabled = false;
        webBrowser.IsWebBrowserContextMenuEnabled = false;
        webBrowser.WebBrowserShortcutsEnabled = false;
        webBrowser.AllowNavigation = true;
        webBrowser.DocumentCompleted += WebBrowser_DocumentCompleted;
        webBrowser.Navigating += WebBrowser_Navigating;

        // OK Button
        okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        okButton.DialogResult = DialogResult.OK;
        okButton.Location = new Point(385, 150);
        okButton.Name = "okButton";
        okButton.Size = new Size(75, 23);
        okButton.TabIndex = 1;
        okButton.Text = "OK";
        okButton.UseVisualStyleBackColor = true;

        // Icon PictureBox
        iconPictureBox.Location = new Point(20, 12);
        iconPictureBox.Name = "iconPictureBox";
        iconPictureBox.Size = new Size(48, 48);
        iconPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        iconPictureBox.TabIndex = 2;
        iconPictureBox.TabStop = false;

        // RichMessageBox
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(484, 185);
        Controls.Add(iconPictureBox);
        Controls.Add(okButton);
        Controls.Add(webBrowser);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "RichMessageBox";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Message";
        ((System.ComponentModel.ISupportInitialize)iconPictureBox).EndInit();
        ResumeLayout(false);
    }

    private void WebBrowser_Navigating(object? sender, WebBrowserNavigatingEventArgs e)
    {
        // Handle all navigation events to prevent IE popups and open URLs in default browser
        if (e.Url != null && 
            !e.Url.ToString().Equals("about:blank", StringComparison.OrdinalIgnoreCase) &&
            !string.IsNullOrEmpty(e.Url.ToString()) &&
            !e.Url.ToString().StartsWith("res://", StringComparison.OrdinalIgnoreCase) &&
            !e.Url.ToString().StartsWith("mk:", StringComparison.OrdinalIgnoreCase))
        {
            // Cancel must be set synchronously inside the handler; the external open is deferred
            // until after the event returns.
            e.Cancel = true;

            // Use BeginInvoke to ensure UI thread safety
            BeginInvoke(new Action(() =>
            {
                OpenUrlExternally(e.Url.ToString());
            }));
        }
    }

    /// <summary>
    /// Text starting with &lt;html or &lt;!DOCTYPE is loaded raw with no encoding; anything else
    /// goes through the markdown-style conversion.
    /// </summary>
    private void SetRichText(string richText)
    {
        try
        {
            string htmlContent;
            // Check if the input is HTML
            if (richText.Trim().StartsWith("<html", StringComparison.OrdinalIgnoreCase) || 
                richText.Trim().StartsWith("<!DOCTYPE", StringComparison.OrdinalIgnoreCase))
            {
                // Already HTML
                htmlContent = richText;
            }
            else
            {
                // Convert plain text with markdown to HTML
                htmlContent = ConvertToHtml(richText);
            }

            // Loading is asynchronous; the size is fixed later in DocumentCompleted, not here.
            webBrowser.DocumentText = htmlContent;
            okButton.Focus();
        }
        catch (Exception)
        {
            // If HTML processing fails, fall back to simple text
            string fallbackHtml = $@"
                <html>
                <body style='font-family: Segoe UI; font-size: 9pt; margin: 0; padding: 8px; background-color: #f0f0f0;'>
                    {richText.Replace("\n", "<br>")}
                </body>
                </html>";

            webBrowser.DocumentText = fallbackHtml;
            okButton.Focus();
        }
    }

    private void WebBrowser_DocumentCompleted(object? sender, WebBrowserDocumentCompletedEventArgs e)
    {
        if (webBrowser.Document?.Body != null)
        {
            AutoSizeFormToContent();
        }
    }

    /// <summary>
    /// UseShellExecute lets the registered handler open the URL, for example the default browser or
    /// the mail client for mailto:.
    /// </summary>
    private void OpenUrlExternally(string url)
    {
        try
        {
            // Clean up the URL
            url = url.Trim();

            // Skip about: URLs
            if (url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Use ProcessStartInfo with UseShellExecute to open URL in default browser
            ProcessStartInfo psi = new()
            {
                FileName = url,
                UseShellExecute = true,
                Verb = "open"
            };

            Process.Start(psi);
        }
        catch (Exception ex)
        {
            // The failure message is shown in Spanish.
            MessageBox.Show($"No se pudo abrir el enlace: {url}\n\nError: {ex.Message}", 
                "Error al abrir enlace", 
                MessageBoxButtons.OK, 
                MessageBoxIcon.Warning);
        }
    }

    private string ConvertToHtml(string richText)
    {
        // Process markdown-style links first
        string processedText = ProcessMarkdownLinks(richText);
        
        // Process basic formatting
        processedText = ApplyBasicFormattingHtml(processedText);

        // Create HTML structure
        string html = $@"
            <!DOCTYPE html>
            <html>
            <head>
                <meta charset='utf-8'>
                <style>
                    body {{ 
                        font-family: 'Segoe UI', Arial, sans-serif; 
                        font-size: 9pt; 
                        margin: 0; 
                        padding: 8px; 
                        background-color: #f0f0f0;
                        cursor: default;
                        line-height: 1.4;
                    }}
                    a {{ 
                        color: #0066cc; 
                        text-decoration: underline; 
                        cursor: pointer;
                    }}
                    a:hover {{ 
                        color: #004499; 
                        text-decoration: underline;
                    }}
                    .header {{ 
                        font-weight: bold; 
                        color: #003366; 
                        margin-bottom: 8px;
                    }}
                    .bullet {{ 
                        color: #006600; 
                        font-weight: bold;
                    }}
                    .line {{ 
                        margin-bottom: 4px; 
                    }}
                    .empty-line {{ 
                        margin-bottom: 8px; 
                    }}
                </style>
            </head>
            <body>
                {processedText}
            </body>
            </html>";

        return html;
    }

    private string ProcessMarkdownLinks(string text)
    {
        // Pattern: [text](url)
        System.Text.RegularExpressions.Regex linkPattern = new(@"\[([^\]]+)\]\(([^)]+)\)");

        return linkPattern.Replace(text, match =>
        {
            string linkText = match.Groups[1].Value;
            string url = match.Groups[2].Value.Trim();

            // Escape HTML characters in attributes
            url = url.Replace("\"", "&quot;");

            return $@"<a href=""{url}"">{linkText}</a>";
        });
    }

    /// <summary>
    /// Each '\n'-separated line becomes its own div. A trailing '\r' from CRLF input is removed by
    /// Trim for the checks, but the untrimmed line is what gets rendered.
    /// </summary>
    private string ApplyBasicFormattingHtml(string text)
    {
        string[] lines = text.Split('\n');
        System.Text.StringBuilder html = new();

        foreach (string line in lines)
        {
            string trimmedLine = line.Trim();

            if (string.IsNullOrEmpty(trimmedLine))
            {
                html.AppendLine("<div class='empty-line'></div>");
                continue;
            }

            // Check if line ends with ":" - apply header formatting
            if (trimmedLine.EndsWith(":") && trimmedLine.Length > 1)
            {
                string headerText = HtmlEncode(line);
                html.AppendLine($"<div class='header line'>{headerText}</div>");
            }
            // Check for bullet points
            else if (trimmedLine.StartsWith("• ") || trimmedLine.StartsWith("- "))
            {
                string processedLine = ConvertPlainUrlsToLinks(line);
                // Always true, since the trimmed line starts with a two-character prefix. Slicing
                // the untrimmed line assumes it has no leading whitespace.
                if (line.Length >= 2)
                {
                    string bullet = line.Substring(0, 2); // Include the space
                    string content = processedLine.Substring(2); // Remove bullet from processed content
                    string bulletHtml = $"<div class='line'><span class='bullet'>{HtmlEncode(bullet)}</span>{content}</div>";
                    html.AppendLine(bulletHtml);
                }
                else
                {
                    string contentHtml = "<div class='line'>" + processedLine + "</div>";
                    html.AppendLine(contentHtml);
                }
            }
            else
            {
                // Regular text with URL conversion
                string processedLine = ConvertPlainUrlsToLinks(line);
                string lineHtml = "<div class='line'>" + processedLine + "</div>";
                html.AppendLine(lineHtml);
            }
        }

        return html.ToString();
    }

    /// <summary>
    /// Existing anchors are matched first and returned unchanged, so links already made from
    /// markdown are not wrapped a second time.
    /// </summary>
    private string ConvertPlainUrlsToLinks(string text)
    {
        // Pattern to detect existing links (kept as they are), URLs and email addresses
        System.Text.RegularExpressions.Regex urlPattern = new(
            @"(<a\s[^>]*>.*?</a>)|(https?://[^\s<>&""']+|www\.[^\s<>&""']+|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,})", 
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        return urlPattern.Replace(text, match =>
        {
            if (match.Groups[1].Success)
            {
                return match.Value;
            }

            string url = match.Value;
            string displayText = url;

            // Normalize URLs
            if (url.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
            {
                url = "https://" + url;
            }
            else if (url.Contains("@") && !url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                url = "mailto:" + url;
            }

            // Escape HTML characters in attributes
            url = url.Replace("\"", "&quot;");

            return $@"<a href=""{url}"">{displayText}</a>";
        });
    }

    private string HtmlEncode(string text)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        return text.Replace("&", "&amp;")
                   .Replace("<", "&lt;")
                   .Replace(">", "&gt;")
                   .Replace("\"", "&quot;")
                   .Replace("'", "&#x27;");
    }

    /// <summary>
    /// The height budget is 20 spacing + 23 button + 25 bottom margin + 30 logo space. Example:
    /// content 200 gives 216 + 12 + 98 = 326, a 326 px form.
    /// </summary>
    private void AutoSizeFormToContent()
    {
        try
        {
            // Get content height (considering padding and fonts)
            int contentHeight = GetHtmlContentHeight();

            // Calculate required height: content + button space + form margins + logo space
            int minFormHeight = Math.Max(80, contentHeight + 16); // 8px padding top + 8px bottom
            int requiredFormHeight = webBrowser.Top + minFormHeight + 20 + 23 + 25 + 30; // 20 spacing + button + bottom margin + logo space

            // Set reasonable limits
            int finalFormHeight = Math.Max(150, Math.Min(requiredFormHeight, 600)); // Min 150px, Max 600px

            // Adjust browser height if needed
            if (requiredFormHeight > 600)
            {
                // Above the 600 px cap the browser gets 600 - 12 - 98 = 490 px when Top is 12, and
                // scrolls.
                webBrowser.Height = 600 - webBrowser.Top - 20 - 23 - 25 - 30;
                webBrowser.ScrollBarsEnabled = true;
            }
            else
            {
                webBrowser.Height = minFormHeight;
                webBrowser.ScrollBarsEnabled = false;
            }

            // Adjust form height
            Height = finalFormHeight;

            // Position OK button at bottom right
            okButton.Top = webBrowser.Bottom + 20;
            okButton.Left = ClientSize.Width - okButton.Width - 15;

            // Ensure form is tall enough for logo visibility
            int logoSafeHeight = okButton.Bottom + 25 + 30; // Button bottom + margin + logo space
            if (Height < logoSafeHeight)
            {
                // Height includes the title bar and borders while okButton.Bottom is in client
                // coordinates, so these checks only grow the form.
                Height = logoSafeHeight;
            }

            // Ensure OK button fits within form
            if (okButton.Bottom + 25 > ClientSize.Height) // 25px bottom margin for logo space
            {
                Height = okButton.Bottom + 25 + 30;
            }

            // Center form on screen
            CenterFormOnScreen();
        }
        catch (Exception)
        {
            // If resizing fails, use safe default
            AutoSizeForm();
        }
    }

    /// <summary>
    /// The chain is: the body ScrollRectangle, then document.body.scrollHeight through script, then
    /// 20 px per element with a minimum of 80. It returns 120 when the body is missing or anything
    /// throws.
    /// </summary>
    private int GetHtmlContentHeight()
    {
        try
        {
            if (webBrowser.Document?.Body != null)
            {
                // Get actual HTML content height
                int scrollHeight = webBrowser.Document.Body.ScrollRectangle.Height;

                // Fallback 1: Check document height
                if (scrollHeight <= 0)
                {
                    // Fallback 2: Use actual document height via JavaScript
                    object? heightObj = webBrowser.Document.InvokeScript("eval", new object[] { "document.body.scrollHeight;" });
                    if (heightObj != null && int.TryParse(heightObj.ToString(), out int jsHeight) && jsHeight > 0)
                    {
                        scrollHeight = jsHeight;
                    }
                    else
                    {
                        // Fallback 3: Estimate based on content
                        int contentLines = webBrowser.Document.Body.All.Count;
                        scrollHeight = Math.Max(80, contentLines * 20); // 20px per element estimate
                    }
                }

                return scrollHeight;
            }
        }
        catch (Exception)
        {
            // If we can't get actual height, use reasonable default
        }

        return 120; // Default reasonable height
    }

    private void SetLogo()
    {
        try
        {
            // Try to load logo.png from resources
            Assembly assembly = Assembly.GetExecutingAssembly();

            try
            {
                using Stream? stream = assembly.GetManifestResourceStream("Typhoon.Windows.logo.png");
                if (stream != null)
                {
                    // The image stays assigned to the PictureBox after the stream is disposed.
                    Image logoImage = Image.FromStream(stream);
                    iconPictureBox.Image = logoImage;

                    // Fit the icon box to the logo; the image itself is zoomed to keep its aspect ratio
                    AdjustIconSize(logoImage);
                }
                else
                {
                    // Hide icon and use full width for text
                    iconPictureBox.Visible = false;
                    webBrowser.Left = 20;
                    webBrowser.Width = 440;
                }
            }
            catch (Exception)
            {
                // Hide icon and use full width for text if there's an error
                iconPictureBox.Visible = false;
                webBrowser.Left = 20;
                webBrowser.Width = 440;
            }
        }
        catch (Exception)
        {
            // Hide icon and use full width for text if there's an error
            iconPictureBox.Visible = false;
            webBrowser.Left = 20;
            webBrowser.Width = 440;
        }
    }

    /// <summary>
    /// The logo scales to fit 64x64 and never goes below 32 per side. Example: a 128x64 logo gives
    /// scale 0.5, box 64x32.
    /// </summary>
    private void AdjustIconSize(Image image)
    {
        int imgWidth = image.Width;
        int imgHeight = image.Height;

        // Calcular escala sin considerar el escalado de Windows Forms
        double scaleX = 64.0 / imgWidth;
        double scaleY = 64.0 / imgHeight;

        // Use the smaller scale to maintain aspect ratio
        double scale = Math.Min(scaleX, scaleY);

        // Set PictureBox size based on scaled image considering possible scaling
        int scaledWidth = Math.Max(32, (int)(imgWidth * scale));
        int scaledHeight = Math.Max(32, (int)(imgHeight * scale));

        iconPictureBox.Size = new Size(scaledWidth, scaledHeight);

        // Position text near the icon without much space, but only if it doesn't affect the original default position
        int originalIconRight = 48; // Original icon right edge (20 + 48 = 68)
        int originalTextLeft = 85;  // Original text left position
        int currentIconRight = iconPictureBox.Left + scaledWidth;

        // Add small spacing between icon and text
        int spacing = 15; // Increased spacing for better separation

        // Only adjust text position if the icon is larger than the default size
        if (scaledWidth != originalIconRight)
        {
            int textLeft = Math.Max(originalTextLeft, currentIconRight + spacing);
            webBrowser.Left = textLeft;

            // Adjust text width to fill remaining space
            int availableWidth = (ClientSize.Width - textLeft - 15); // 15px right margin
            // The minimum width of 300 can push the browser past the 484 px client width when the
            // icon is wide.
            webBrowser.Width = Math.Max(300, availableWidth);
        }
    }

    private void AutoSizeForm()
    {
        // Estimate reasonable height using document length with padding
        int contentHeight = Math.Max(120, Math.Min(400, webBrowser.DocumentText.Length / 8)); // Account for padding
        int requiredFormHeight = webBrowser.Top + contentHeight + 20 + 23 + 25 + 30; // 20 spacing + button + bottom margin + logo space

        // Adjust form height
        int minFormHeight = Math.Max(150, Math.Min(requiredFormHeight, 600));
        webBrowser.Height = Math.Min(contentHeight, 600 - webBrowser.Top - 20 - 23 - 25 - 30);
        Height = minFormHeight;

        // Adjust OK button
        okButton.Top = webBrowser.Bottom + 20;
        okButton.Left = ClientSize.Width - okButton.Width - 15;

        // Center form
        CenterFormOnScreen();
    }

    /// <summary>
    /// After centering, the form is clamped into the working area of its screen; right and bottom
    /// are applied first, so a form larger than the screen ends up aligned to the top-left.
    /// </summary>
    private void CenterFormOnScreen()
    {
        // Use owner form center if available
        if (Owner != null)
        {
            // Calculate center coordinates of the owner form
            Point ownerCenter = new(
                Owner.Location.X + Owner.Width / 2,
                Owner.Location.Y + Owner.Height / 2
            );

            // Position the dialog centered over owner
            Location = new Point(
                ownerCenter.X - Width / 2,
                ownerCenter.Y - Height / 2
            );
        }
        else
        {
            // Fallback: center on current screen
            Screen currentScreen = Screen.FromControl(this);
            Location = new Point(
                (currentScreen.WorkingArea.Width - Width) / 2 + currentScreen.WorkingArea.X,
                (currentScreen.WorkingArea.Height - Height) / 2 + currentScreen.WorkingArea.Y
            );
        }

        Rectangle screenBounds = Screen.FromControl(this).WorkingArea;
        if (Right > screenBounds.Right)
        {
            Left = screenBounds.Right - Width;
        }
        if (Bottom > screenBounds.Bottom)
        {
            Top = screenBounds.Bottom - Height;
        }
        if (Left < screenBounds.Left)
        {
            Left = screenBounds.Left;
        }
        if (Top < screenBounds.Top)
        {
            Top = screenBounds.Top;
        }
    }
}
