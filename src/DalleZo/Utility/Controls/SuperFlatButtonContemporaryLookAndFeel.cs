/*
 * Paints a flat button in one pass. It fills a rounded outline with a vertical gradient chosen
 * from the enabled, hover and pressed state, then draws an optional drop-down arrow with
 * separator, an optional image with hover shadow, centred text and a focus rectangle. The arrow
 * reserves a right margin and the image a left margin, and the text is centred in the space
 * between them.
 */
using System.Drawing.Drawing2D ;
using System.Windows.Forms;

using System.Security.Permissions;
using System.Drawing;


namespace DalleZo.Utility.Controls {	
				public class SuperFlatButtonContemporaryLookAndFeel : SuperFlatButtonLookAndFeel {
					private const int DOWN_ARROW_SECTION_WIDTH = 13 ;
					
					public void PaintButton(Graphics g, bool isMouseOver, bool isMouseDown, bool enabled, bool focused, Font font, string text, Image image, Rectangle rect, DropDownStyle dropDownStyle, MouseDownPosition mouseDownPosition) {
						// Only the top-left and bottom-right corners are rounded, each with a
						// 9-pixel arc; the straight edges start 4 pixels in to meet them.
						GraphicsPath path = new GraphicsPath() ;
						path.AddArc(rect.X , rect.Y, 9, 9, 180, 90) ;
						path.AddLine(rect.X + 4, rect.Y, rect.Right-1, rect.Y) ;
						path.AddLine(rect.X + rect.Width -1, rect.Y, rect.Right-1, rect.Bottom - 1 - 4) ;
						path.AddArc(rect.Right - 10, rect.Bottom - 10, 9, 9, 0f, 90f) ;
						path.AddLine(rect.Right - 1 -4, rect.Bottom-1, rect.Left, rect.Bottom-1) ;
						path.AddLine(rect.Left, rect.Bottom-1, rect.Left, rect.Top + 4) ;

						Color colBorder = SystemColors.ControlLightLight ;
						Color colSurface = SystemColors.Control ;
						// Hover without press gives a flat light fill, and press gives a
						// dark-to-normal gradient. Every other state, including disabled, keeps
						// the default light-to-normal gradient.
						if (enabled) {
							if (isMouseOver) {
								if (isMouseDown) {
									colBorder = SystemColors.ControlDark ;
									colSurface = SystemColors.Control ;
								} else {
									colBorder = SystemColors.ControlLightLight ;
									colSurface = SystemColors.ControlLightLight ;
								}
							}
						}
						using (Brush brush = new LinearGradientBrush(rect, colBorder, colSurface, LinearGradientMode.Vertical)) {
							g.FillPath(brush, path) ;
						}
						g.DrawPath(enabled ? SystemPens.ControlDarkDark : SystemPens.ControlDark, path) ;
						
						int rightMargin = 0 ;
						if (dropDownStyle == DropDownStyle.Composite || dropDownStyle == DropDownStyle.Separate) {
							// The arrow is three lines narrowing downward, centred 7 pixels from
							// the right edge at half height and measured from the graphics origin;
							// width 80 and height 24 put it at x 73, y 12.
							int deltaX = rect.Width - 7 ;
							int deltaY = rect.Height / 2 ;
							Pen p = enabled ? (isMouseDown && (mouseDownPosition == MouseDownPosition.DownArrow || dropDownStyle == DropDownStyle.Composite) ? SystemPens.HighlightText : SystemPens.ControlText) : SystemPens.GrayText ;
							g.DrawLine(p, deltaX-2, deltaY-1, deltaX+2, deltaY-1) ;
							g.DrawLine(p, deltaX-1, deltaY, deltaX+1, deltaY) ;
							g.DrawLine(p, deltaX, deltaY+1, deltaX, deltaY) ;
							
							rightMargin = DOWN_ARROW_SECTION_WIDTH ;
							
							if (dropDownStyle == DropDownStyle.Separate) {
								// A dark and a light line side by side mark the split between the
								// two sections; with width 80 the dark one sits at x 66.
								int x = rect.Width - rightMargin - 1;
								g.DrawLine(SystemPens.ControlDark, x, 2, x, rect.Height-3) ;
								g.DrawLine(SystemPens.ControlLight, x+1, 2, x+1, rect.Height-3) ;
							}
						}
						
						int leftMargin = 0 ;
						if (image != null) {
							Size imgSize = image.Size ;
							// top centres the image vertically and also serves as its left inset;
							// height 24 and a 16-pixel image give 3, and leftMargin then becomes
							// 16 + 3 + 2 = 21.
							int top = (rect.Height - imgSize.Height - 2) / 2 ;
							int iconY = top ;
							int iconX = top ;
							if (text == null || text == "") iconX = (rect.Width - rightMargin - imgSize.Width - 2) / 2 ;
							
							if (enabled) {
								// Hovering draws the image raised above a shadow offset by 2;
								// otherwise the image is drawn shifted 1 pixel, giving a pressed
								// look.
								if (isMouseOver == true && !isMouseDown) {
									DrawShadow(g, image, iconX + 2, iconY + 2) ;
									g.DrawImage(image, iconX, iconY) ;
								} else {
									g.DrawImage(image, iconX + 1, iconY + 1) ;
								}
							} else {
								ControlPaint.DrawImageDisabled(g, image, iconX+1, iconY+1, SystemColors.Control) ;
							}
							leftMargin += imgSize.Width + top + 2 ;
						}
						
                        {
                            SizeF textSize = g.MeasureString(text, font);
                            if (enabled)
                            {
                                g.DrawString(text, font, SystemBrushes.ControlText, leftMargin + (rect.Width - leftMargin - textSize.Width - rightMargin) / 2f, (rect.Height - textSize.Height) / 2f);
                            }
                            else
                            {
                                ControlPaint.DrawStringDisabled(g, text, font, SystemColors.Control, new RectangleF(leftMargin + (rect.Width - leftMargin - textSize.Width - rightMargin) / 2f, (rect.Height - textSize.Height) / 2f, textSize.Width, textSize.Height), StringFormat.GenericTypographic);
                            }
                            if (focused)
                            {
                                Rectangle focusRect = rect;
                                focusRect.Inflate(-2, -2);
                                ControlPaint.DrawFocusRectangle(g, focusRect);
                            }
                            path.Dispose();
                        }						
					}
					
					private static void DrawShadow(Graphics g, Image iconImage, int left, int top) {
						System.Drawing.Imaging.ImageAttributes ia ;
						System.Drawing.Imaging.ColorMatrix cm ;
		
						ia = new System.Drawing.Imaging.ImageAttributes() ;
						cm = new System.Drawing.Imaging.ColorMatrix() ;
						// Zeroing the colour scale and scaling alpha to 0.25 turns the image into
						// a quarter-opacity black silhouette.
						cm.Matrix00 = cm.Matrix11 = cm.Matrix22 = 0f ;
						cm.Matrix33 = 0.25f ;
						ia.SetColorMatrix(cm) ;

						g.DrawImage(iconImage, new Rectangle(left, top, iconImage.Width, iconImage.Height), 0, 0, iconImage.Width, iconImage.Height, GraphicsUnit.Pixel, ia) ;
					}
				}
}
