using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Animation
{
	public class  AnimateControl : System.Windows.Forms.UserControl
	{
		private System.Drawing.Bitmap animatedImage;

		public Bitmap Image
		{ get { return animatedImage; }
			set { animatedImage = value; }
		}

		private bool currentlyAnimating = false;
		private bool imageAnimatorCalled = false;
		
		public bool Animating
		{
			get { return currentlyAnimating; }
			set
			{ 
				currentlyAnimating = value;
				if (animatedImage != null)
				{
						imageAnimatorCalled = true;

					if (currentlyAnimating)
						ImageAnimator.Animate(animatedImage, new EventHandler(this.OnFrameChanged));
					else
						ImageAnimator.StopAnimate(
							animatedImage, new EventHandler(this.OnFrameChanged));
				}
			}
		}
		
		// Whenever the animated image changes a frame, we'll 
		// receive the OnFrameChanged event.
		
		private void OnFrameChanged(Object o, EventArgs e)
		{
		// Force a call to OnPaint.
			Invalidate(); 
		}
		
		// On paint we simply draw the current frame of the 
		// animated image at position 0,0.
		protected override void OnPaint(PaintEventArgs e)
		{
		// Begin here.
			base.OnPaint(e); 
		
			if(animatedImage != null)
			{
			// Begin the animation only once.
				if (currentlyAnimating && !imageAnimatorCalled)     
				{
					Animating = true;
				}
			
			// Get the next frame ready for rendering.
				ImageAnimator.UpdateFrames(animatedImage);         
			
			// Draw the next frame in the animation.
				e.Graphics.DrawImage(this.animatedImage, new System.Drawing.Point(0,0));   
			}
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;

		public AnimateControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				Animating = false;
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			// 
			// AnimateControl
			// 
			this.Name = "AnimateControl";
			this.Size = new System.Drawing.Size(56, 40);

		}
		#endregion

        int Xstart,Ystart;
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
        
		   if (e.Button == MouseButtons.Left){
				Xstart = e.X;
				Ystart = e.Y;
			}

          base.OnMouseDown  (e); 
		}

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{

			if (e.Button == MouseButtons.Left){
				int X,Y;
				X = (this.Location.X + (e.X - Xstart));
				Y = (this.Location.Y + (e.Y - Ystart));
				this.Location  = new System.Drawing.Point(X, Y); 
        	  
       	}	
		base.OnMouseMove  (e);
        
		}

        
    
	}
}
