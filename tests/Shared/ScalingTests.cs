extern alias TrainerUnderTest;
using System.Drawing;
using System.Windows.Forms;
using TrainerUnderTest::AnstossTrainer.Shared;
using Xunit;

/// <summary>
/// A screen follows the window's size through ViewScaler. Both test projects compile this file;
/// the alias TrainerUnderTest names the trainer each one references, so it tests that trainer's scaler.
/// </summary>
public class ScalingTests
{
    [Fact]
    public void AControlAddedAgainAndAScrolledScreenKeepTheirDesignPlaces()
    {
        using (var form = new Form { ClientSize = new Size(400, 300) })
        {
            var view = new UserControl { Size = new Size(200, 100), AutoScroll = true };
            var label = new Label { Bounds = new Rectangle(10, 10, 50, 20) };
            var far = new Label { Bounds = new Rectangle(10, 400, 50, 20) };
            view.Controls.Add(label);
            view.Controls.Add(far);
            form.Controls.Add(view);
            form.Show();
            using (var scaler = new ViewScaler(view))
            {
                scaler.ScaleTo(new Size(400, 200));
                Assert.Equal(new Rectangle(20, 20, 100, 40), label.Bounds);
                // Removed and added again, it is scaled from its design bounds once more, not twice.
                view.Controls.Remove(label);
                view.Controls.Add(label);
                Assert.Equal(new Rectangle(20, 20, 100, 40), label.Bounds);

                // The scrolled screen itself is unscrolled while its controls move, then scrolled
                // back, so they stay where the design puts them.
                view.AutoScrollPosition = new Point(0, 100);
                scaler.ScaleTo(new Size(200, 100));
                Assert.Equal(400, far.Top - view.AutoScrollPosition.Y);
            }
        }
    }
}
