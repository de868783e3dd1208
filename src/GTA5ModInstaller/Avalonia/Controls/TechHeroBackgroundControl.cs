/*
 * Animates a sci-fi style HUD background. A dispatcher timer ticks about 30 times a second. Each
 * tick advances a few phase fields (two ring angles, a pulse radius and alpha, a bouncing
 * scan-line position and a breathing phase) and then requests a redraw. Render reads those fields
 * and paints a radial gradient, a grid, pulse circles, a rotating arc ring, a counter-rotating
 * tick ring, corner brackets and the scan line. All HUD shapes share one centre, placed at the
 * horizontal middle and shifted vertically by HudCenterYOffset.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace GTA5ModInstaller.Avalonia.Controls
{
    public class TechHeroBackgroundControl : Control
    {
        /// <summary>
        /// Built once in the constructor. It is started and stopped by attachment to the visual
        /// tree and by visibility changes, and it runs its ticks on the UI dispatcher.
        /// </summary>
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Phase of the arc-segment ring in radians. It grows each tick and is wrapped back by one
        /// turn so it stays within a single revolution.
        /// </summary>
        private double _angleRing1 = 0;
        /// <summary>
        /// Phase of the tick ring. It decreases, so this ring turns the opposite way from the arc
        /// ring, and it is wrapped above -2π.
        /// </summary>
        private double _angleRing2 = 0;
        /// <summary>
        /// Vertical position of the scan line. It bounces between 0 and Bounds.Height and may
        /// overshoot either end by one step before turning.
        /// </summary>
        private double _scanLineY = 0;
        /// <summary>
        /// Radius and opacity of the pulse. They grow and fade together and are reset as a pair.
        /// </summary>
        private double _pulseRadius = 60;
        private double _pulseAlpha = 0.5;
        private bool _scanLineDown = true;
        private double _breathe = 0;

        /// <summary>
        /// Vertical shift of the HUD centre from the control's middle, where negative moves it up.
        /// With the default of -124 and a height of 600, the centre sits at y = 300 - 124 = 176.
        /// </summary>
        public double HudCenterYOffset
        {
            get => GetValue(HudCenterYOffsetProperty);
            set => SetValue(HudCenterYOffsetProperty, value);
        }
        public static readonly StyledProperty<double> HudCenterYOffsetProperty =
            AvaloniaProperty.Register<TechHeroBackgroundControl, double>(nameof(HudCenterYOffset), defaultValue: -124.0);

        public TechHeroBackgroundControl()
        {
            // The pulse circle can reach a radius of about 190 and the brackets about 121.5 from
            // the centre, so on small controls these shapes would spill past the edges.
            ClipToBounds = true;
            // Framerate controller for consistent tick timing
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(33), DispatcherPriority.Render, OnTimerTick);
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            // Pairs with the stop on detach, so a control removed from the tree stops invalidating
            // itself.
            _timer.Start();
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            _timer.Stop();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == IsVisibleProperty)
            {
                // Works together with the IsVisible guard in OnTimerTick, which covers the case
                // where the timer was started on attach while the control was hidden.
                if (IsVisible) _timer.Start();
                else _timer.Stop();
            }
        }

        private void OnTimerTick(object? sender, EventArgs e)
        {
            if (!IsVisible) return;

            // Update ring angles
            _angleRing1 += 0.018;
            // At 0.018 per tick, one revolution takes about 349 ticks (roughly 11.5 s at 33 ms).
            // The ring below, at 0.012, takes about 524 ticks.
            if (_angleRing1 > Math.PI * 2) _angleRing1 -= Math.PI * 2;
            _angleRing2 -= 0.012;
            if (_angleRing2 < -Math.PI * 2) _angleRing2 += Math.PI * 2;

            // Update pulse (expanding soft rings)
            _pulseRadius += 1.4;
            _pulseAlpha -= 0.007;
            // The alpha check fires first. Alpha falls from 0.5 to -0.004 on tick 72, when the
            // radius is 60 + 72 × 1.4 = 160.8. The radius limit of 190 would only be passed on
            // tick 93.
            if (_pulseRadius > 190 || _pulseAlpha <= 0)
            {
                _pulseRadius = 60;
                _pulseAlpha = 0.5;
            }

            // Update scan line
            if (_scanLineDown)
            {
                _scanLineY += 2.2;
                // The direction flips only after the line passes the edge. Before layout,
                // Bounds.Height is 0, so the line turns back almost at once.
                if (_scanLineY > Bounds.Height) _scanLineDown = false;
            }
            else
            {
                _scanLineY -= 2.2;
                if (_scanLineY < 0) _scanLineDown = true;
            }

            // Breathe glow on corners
            _breathe += 0.04;
            if (_breathe > Math.PI * 2) _breathe -= Math.PI * 2;

            // Schedules Render, which reads the fields updated above.
            InvalidateVisual();
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);

            var rect = Bounds;
            double w = rect.Width;
            double h = rect.Height;
            // Skips drawing when the size is too small or layout has not happened yet.
            if (w <= 10 || h <= 10) return;

            // 1. Deep Background Radial Glow
            var radialBrush = new RadialGradientBrush
            {
                Center = new RelativePoint(0.5, 0.42, RelativeUnit.Relative),
                GradientOrigin = new RelativePoint(0.5, 0.42, RelativeUnit.Relative),
                RadiusX = new RelativeScalar(0.75, RelativeUnit.Relative),
                RadiusY = new RelativeScalar(0.75, RelativeUnit.Relative),
                GradientStops = new GradientStops
                {
                    new GradientStop(Color.FromArgb(255, 14, 24, 46), 0.0), // Slightly lighter center
                    new GradientStop(Color.FromArgb(255, 8, 14, 26), 0.5),
                    new GradientStop(Color.FromArgb(255, 3, 6, 12), 1.0)    // Pure dark corners
                }
            };
            // Brushes and pens are created anew on every frame, with nothing cached between
            // renders.
            context.DrawRectangle(radialBrush, null, rect);

            // 2. Tech Grid (56px intervals)
            var gridPen = new Pen(new SolidColorBrush(Color.FromArgb(16, 56, 189, 248)), 1.0);
            double gridStep = 56;
            // Lines start at the top-left edge (0, 56, 112, …), so the grid is not aligned to the
            // HUD centre.
            for (double x = 0; x < w; x += gridStep)
            {
                context.DrawLine(gridPen, new Point(x, 0), new Point(x, h));
            }
            for (double y = 0; y < h; y += gridStep)
            {
                context.DrawLine(gridPen, new Point(0, y), new Point(w, y));
            }

            // Center coordinate (nudged up by dynamic layout metric)
            double cx = w * 0.5;
            double cy = (h * 0.5) + HudCenterYOffset;

            // 3. Pulse rings (soft expanding glowing edges)
            byte pulseAlphaByte = (byte)(Math.Clamp(_pulseAlpha, 0, 1) * 110);
            var pulsePen = new Pen(new SolidColorBrush(Color.FromArgb(pulseAlphaByte, 59, 130, 246)), 1.8);
            context.DrawEllipse(null, pulsePen, new Point(cx, cy), _pulseRadius, _pulseRadius);
            
            // Inner secondary pulse
            double innerPulseRadius = _pulseRadius * 0.65;
            // Half the outer opacity, truncated, so 55 gives 27.
            var innerPulsePen = new Pen(new SolidColorBrush(Color.FromArgb((byte)(pulseAlphaByte * 0.5), 14, 165, 233)), 1.2);
            context.DrawEllipse(null, innerPulsePen, new Point(cx, cy), innerPulseRadius, innerPulseRadius);

            // 4. Rotating concentric rings
            double r1 = 76; // Inner ring
            var ring1Pen = new Pen(new SolidColorBrush(Color.FromArgb(90, 56, 189, 248)), 2.0);
            // Four lit segments, each covering 45% of a quarter turn (about 40.5°), with gaps
            // between them.
            DrawRotatedArcSegments(context, cx, cy, r1, _angleRing1, 4, 0.45, ring1Pen);

            double r2 = 98; // Outer ring
            var ring2Pen = new Pen(new SolidColorBrush(Color.FromArgb(65, 99, 102, 241)), 1.5);
            // Sixteen radial ticks, each 10 px long and centred on the 98 px radius.
            DrawRotatedTicks(context, cx, cy, r2, _angleRing2, 16, 5, ring2Pen);

            // 5. Crosshair Targeting Brackets (with breathing)
            double bracketSize = 118 + (Math.Sin(_breathe) * 3.5);
            double length = 14;
            var bracketPen = new Pen(new SolidColorBrush(Color.FromArgb(140, 56, 189, 248)), 2.0);

            context.DrawLine(bracketPen, new Point(cx - bracketSize, cy - bracketSize), new Point(cx - bracketSize + length, cy - bracketSize));
            context.DrawLine(bracketPen, new Point(cx - bracketSize, cy - bracketSize), new Point(cx - bracketSize, cy - bracketSize + length));

            context.DrawLine(bracketPen, new Point(cx + bracketSize, cy - bracketSize), new Point(cx + bracketSize - length, cy - bracketSize));
            context.DrawLine(bracketPen, new Point(cx + bracketSize, cy - bracketSize), new Point(cx + bracketSize, cy - bracketSize + length));

            context.DrawLine(bracketPen, new Point(cx - bracketSize, cy + bracketSize), new Point(cx - bracketSize + length, cy + bracketSize));
            context.DrawLine(bracketPen, new Point(cx - bracketSize, cy + bracketSize), new Point(cx - bracketSize, cy + bracketSize - length));

            context.DrawLine(bracketPen, new Point(cx + bracketSize, cy + bracketSize), new Point(cx + bracketSize - length, cy + bracketSize));
            context.DrawLine(bracketPen, new Point(cx + bracketSize, cy + bracketSize), new Point(cx + bracketSize, cy + bracketSize - length));

            // 6. Scan Line Effect
            var scanGradient = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative),
                GradientStops = new GradientStops
                {
                    new GradientStop(Color.FromArgb(0, 56, 189, 248), 0.0),
                    new GradientStop(Color.FromArgb(35, 56, 189, 248), 0.5),
                    new GradientStop(Color.FromArgb(0, 56, 189, 248), 1.0)
                }
            };
            var scanPen = new Pen(scanGradient, 1.5);
            // The gradient is relative to the line's bounds, so the line fades out at both sides
            // and is brightest in the middle.
            context.DrawLine(scanPen, new Point(0, _scanLineY), new Point(w, _scanLineY));
        }

        private static void DrawRotatedArcSegments(DrawingContext ctx, double cx, double cy, double radius, double baseAngle, int segments, double arcFrac, Pen pen)
        {
            // stepAngle spaces the segments evenly around the circle, and segArc is the lit
            // fraction of each step. The segments turn together as baseAngle changes.
            double stepAngle = (Math.PI * 2) / segments;
            double segArc = stepAngle * arcFrac;
            for (int i = 0; i < segments; i++)
            {
                double startAngle = baseAngle + (i * stepAngle);
                double endAngle = startAngle + segArc;
                int points = 6;
                
                Point start = new Point(cx + Math.Cos(startAngle) * radius, cy + Math.Sin(startAngle) * radius);
                // Approximates the arc with six straight pieces. Each piece starts where the
                // previous one ended, so the polyline has no gaps.
                for (int p = 1; p <= points; p++)
                {
                    double interpAngle = startAngle + (endAngle - startAngle) * ((double)p / points);
                    Point end = new Point(cx + Math.Cos(interpAngle) * radius, cy + Math.Sin(interpAngle) * radius);
                    ctx.DrawLine(pen, start, end);
                    start = end;
                }
            }
        }

        private static void DrawRotatedTicks(DrawingContext ctx, double cx, double cy, double radius, double baseAngle, int tickCount, double tickLen, Pen pen)
        {
            // Ticks are spaced evenly, with the first at baseAngle.
            double step = (Math.PI * 2) / tickCount;
            for (int i = 0; i < tickCount; i++)
            {
                double angle = baseAngle + (i * step);
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);
                
                // Both endpoints lie on the same ray from the centre, tickLen inside and outside
                // the radius.
                Point p1 = new Point(cx + cos * (radius - tickLen), cy + sin * (radius - tickLen));
                Point p2 = new Point(cx + cos * (radius + tickLen), cy + sin * (radius + tickLen));
                ctx.DrawLine(pen, p1, p2);
            }
        }
    }
}
