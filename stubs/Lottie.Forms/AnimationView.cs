// Stand-in for Lottie.Forms.AnimationView: a plain view that keeps its animation file and playing state
// (nothing is drawn off a phone); a tap raises OnClick.
using System;
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView), null);
        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false,
                propertyChanged: (b, o, n) => { if ((bool)n) ((AnimationView)b).Play(); });
        public static readonly BindableProperty LoopProperty =
            BindableProperty.Create(nameof(Loop), typeof(bool), typeof(AnimationView), false);
        public static readonly BindableProperty SpeedProperty =
            BindableProperty.Create(nameof(Speed), typeof(float), typeof(AnimationView), 1f);
        public static readonly BindableProperty IsAnimatingProperty =
            BindableProperty.Create(nameof(IsAnimating), typeof(bool), typeof(AnimationView), false);

        public AnimationView()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnClick?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tap);
        }

        /// <summary>The animation's file name (a JSON resource of the phone project).</summary>
        public string Animation { get => (string)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public bool Loop { get => (bool)GetValue(LoopProperty); set => SetValue(LoopProperty, value); }
        public float Speed { get => (float)GetValue(SpeedProperty); set => SetValue(SpeedProperty, value); }
        public bool IsAnimating { get => (bool)GetValue(IsAnimatingProperty); private set => SetValue(IsAnimatingProperty, value); }

        /// <summary>The last frame segment played (the whole animation after Play: 0 to -1).</summary>
        public (int Start, int End) Segment { get; private set; } = (0, -1);

        public event EventHandler OnClick;

        public void Play()
        {
            Segment = (0, -1);
            IsAnimating = true;
        }

        public void PlayFrameSegment(int startFrame, int endFrame)
        {
            Segment = (startFrame, endFrame);
            IsAnimating = true;
        }
    }
}
