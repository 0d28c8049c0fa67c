/*
 * Countdown run by the component loop: start() loads Delay, each handle() counts one step down,
 * and Tick fires when zero is reached; it draws nothing and never claims the mouse.
 */
namespace Canon {
    class Timer : CanonInterface.Component {
        public event SimpleEvent Tick;
        private int delay;
        private int counter;

        public int Delay {
            get { return this.delay; }
            set { this.delay = value; }
        }

        public Timer(int delay) {
            this.delay = delay;
        }

        /// <summary>
        /// A delay of 0 neither runs nor fires.
        /// </summary>
        public bool running() {
            return this.counter != 0;
        }

        public void start() {
            this.counter = this.delay;
        }

        public override bool handle(CanonInterface.MouseState mouse) {
            // The counter stops at zero, so Tick fires once per start().
            if (counter > 0 && --counter == 0)
                if (Tick != null)
                    Tick(this);
            return false;
        }

        public override void draw() { }
    } 
}
