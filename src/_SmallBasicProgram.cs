/*
 * Drives an EV3 robot through one fixed route. _Main loads tuning gains, sensor thresholds and
 * distance tables into static fields, calls setup to put the three sensors in mode 0, then runs
 * main. main chains these steps: line alignment, straight drives converted to wheel degrees by
 * dist_to_degrees, spins from the turn helpers, a line follow up to a marker, and an ultrasonic
 * approach whose stop flag picks grab_ball_45 or grab_ball_90. Helpers pass values only through
 * shared fields (f_dist in, degrees out, angle and stop), so the order of calls matters.
 */
using Microsoft.SmallBasic.Library;

/// <summary>
/// Every setting and working value is a static Primitive, so any helper can read or change any of
/// them.
/// </summary>
internal sealed class _SmallBasicProgram {
/// <summary>
/// Naming both drive ports in one string lets MoveSync and Stop act on both motors in one call.
/// </summary>
private static Primitive port_motors;
private static Primitive port_motor_left;
private static Primitive port_motor_right;
private static Primitive port_claw;
private static Primitive port_sens_line;
private static Primitive port_sens_cross;
private static Primitive port_ultrasonic_sens;
private static Primitive kp;
private static Primitive k_aligment;
private static Primitive motor_power;
private static Primitive claw_speed;
private static Primitive claw_degrees;
private static Primitive black_line;
private static Primitive black_cross;
private static Primitive white_line;
private static Primitive white_cross;
private static Primitive red_cross;
private static Primitive white_avg;
private static Primitive black_avg;
private static Primitive middle_value;
private static Primitive middle_value_line;
private static Primitive middle_value_cross;
private static Primitive difference;
private static Primitive wheel_radius;
private static Primitive rotate_radius;
private static Primitive dist_to_sensors;
private static Primitive dist_to_ultrasonic;
private static Primitive dist_to_first_layer;
private static Primitive dist_to_second_balls_lay;
private static Primitive dist_to_end_balls_lay;
/// <summary>
/// Upper limit on the average wheel degrees that move_until_balls may travel.
/// </summary>
private static Primitive n_degreese;
private static Primitive dist_to_box;
private static Primitive dist_back_from_line;
private static Primitive dist_between_balls;
private static Primitive dist_between_boxes;
private static Primitive dist_to_boxes;
private static Primitive i;
private static Primitive dists;
/// <summary>
/// Input to dist_to_degrees; it must be set before each call.
/// </summary>
private static Primitive f_dist;
private static Primitive balls_dist;
private static Primitive red_line;
/// <summary>
/// Set to 1 only by move_until_balls and read by main to choose the grab routine.
/// </summary>
private static Primitive stop;
private static Primitive n;
private static Primitive p_value;
private static Primitive finish;
private static Primitive error_left;
private static Primitive error_right;
private static Primitive motor_left_speed;
private static Primitive motor_right_speed;
/// <summary>
/// Shared by the turn helpers, move_to_cross_center and the grab and release routines, so every
/// turn call replaces whatever value it held.
/// </summary>
private static Primitive angle;
private static Primitive degrees;

internal static void _Main() {
Microsoft.SmallBasic.Library.Internal.SmallBasicApplication.BeginProgram();
port_motors = "AD";
port_motor_left = "A";
port_motor_right = "D";
port_claw = "B";
port_sens_line = 2;
port_sens_cross = 4;
port_ultrasonic_sens = 3;
// kp is the gain of move_line_until_cross and k_aligment the gain of line_aligment.
kp = 0.9;
k_aligment = 0.6;
motor_power = 40;
claw_speed = 100;
claw_degrees = 900;
// Calibrated reflected-light percentages for each sensor on black and white surfaces.
black_line = 17;
black_cross = 13;
white_line = 91;
white_cross = 85;
red_cross = 75;
// white_avg = (91+85)/2 = 88, black_avg = (17+13)/2 = 15, and the shared midpoint is 15 + 73/2 =
// 51.5.
white_avg = (white_line+white_cross)/2;
black_avg = (black_line+black_cross)/2;
middle_value = black_avg+((white_avg-black_avg)/2);
// Per-sensor midpoints: line sensor 17 + 74/2 = 54, cross sensor 13 + 72/2 = 49.
middle_value_line = black_line+((white_line-black_line)/2);
middle_value_cross = black_cross+((white_cross-black_cross)/2);
difference = 4;
// Casting to Primitive makes the division fractional, giving 27.5 and 82.5; their ratio of 3 means
// one degree of robot spin takes three wheel degrees.
wheel_radius = (Primitive)55/2;
rotate_radius = (Primitive)165/2;
dist_to_sensors = 10;
dist_to_ultrasonic = 6.5;
dist_to_first_layer = 710;
dist_to_second_balls_lay = 110;
dist_to_end_balls_lay = 147;
n_degreese = 450;
dist_to_box = 6;
dist_back_from_line = 20;
dist_between_balls = 5;
dist_between_boxes = 70;
// The array is 1-based: slot 1 is 100 and each later slot adds 70, so slots 2 to 10 hold 170, 240
// and so on up to 730.
dist_to_boxes =  Microsoft.SmallBasic.Library.Primitive.SetArrayValue(100, dist_to_boxes, 1);
i = 2;
while (Microsoft.SmallBasic.Library.Primitive.ConvertToBoolean((i<=10))) {
dist_to_boxes =  Microsoft.SmallBasic.Library.Primitive.SetArrayValue(  Microsoft.SmallBasic.Library.Primitive.GetArrayValue(dist_to_boxes, i-1)+dist_between_boxes, dist_to_boxes, i);
i = i+1;
}
// dists[1] = 82.5/10 + 10 + 5 = 23.25; main reads slots 1 to 4 as f_dist values.
dists =  Microsoft.SmallBasic.Library.Primitive.SetArrayValue(rotate_radius/10+dist_to_sensors+5, dists, 1);
dists =  Microsoft.SmallBasic.Library.Primitive.SetArrayValue(60, dists, 2);
dists =  Microsoft.SmallBasic.Library.Primitive.SetArrayValue(85, dists, 3);
dists =  Microsoft.SmallBasic.Library.Primitive.SetArrayValue(15, dists, 4);
f_dist = 0;
balls_dist =  Microsoft.SmallBasic.Library.Primitive.SetArrayValue(0, balls_dist, 1);
red_line = "false";
stop = 0;
n = 0;
// setup must run before main so the sensor modes are set before the first reading.
setup();
main();
Microsoft.SmallBasic.Library.TextWindow.PauseIfVisible();
Microsoft.SmallBasic.Library.Internal.SmallBasicApplication.EndProgram();
}

internal static void move_line_until_cross() {
// Loops until index 0 of the cross sensor's raw reading equals 5; main sets that sensor to mode 2
// before calling and back to 0 afterwards.
while (Microsoft.SmallBasic.Library.Primitive.ConvertToBoolean((SmallBasicEV3Extension.Sensor.ReadRawValue(port_sens_cross, 0)!=5))) {
// Proportional steering on the left wheel only: a line reading of 64 gives (64-54)*0.9 = 9, so the
// left wheel runs at 49 and the right at 40; a reading of 44 gives 31 on the left.
p_value = (SmallBasicEV3Extension.Sensor.ReadPercent(port_sens_line)-middle_value_line)*kp;
SmallBasicEV3Extension.Motor.StartPower(port_motor_left, motor_power+p_value);
SmallBasicEV3Extension.Motor.StartPower(port_motor_right, motor_power);
}
SmallBasicEV3Extension.Motor.Stop(port_motors, "true");
}

internal static void move_until_balls() {
// Resetting the counters makes GetCount measure only this call's travel.
SmallBasicEV3Extension.Motor.ResetCount(port_motors);
// n counts calls.
n = n+1;
// Drives while the ultrasonic raw reading is above 110 and the average of both wheel counts is
// below 450; the loop ends when either condition fails.
while (Microsoft.SmallBasic.Library.Primitive.ConvertToBoolean(Microsoft.SmallBasic.Library.Primitive.op_And(SmallBasicEV3Extension.Sensor.ReadRawValue(port_ultrasonic_sens, 0)>dist_to_second_balls_lay, ((SmallBasicEV3Extension.Motor.GetCount(port_motor_left)+SmallBasicEV3Extension.Motor.GetCount(port_motor_right))/2)<n_degreese))) {
SmallBasicEV3Extension.Motor.StartPower(port_motor_left, motor_power);
SmallBasicEV3Extension.Motor.StartPower(port_motor_right, motor_power);
}
SmallBasicEV3Extension.Motor.Stop(port_motors, "true");
// The flag is set when the distance limit ended the loop, meaning the reading never fell to 110 or
// below; nothing in this method clears it again.
if (Microsoft.SmallBasic.Library.Primitive.ConvertToBoolean((((SmallBasicEV3Extension.Motor.GetCount(port_motor_left)+SmallBasicEV3Extension.Motor.GetCount(port_motor_right))/2)>=n_degreese))) {
stop = 1;
}
}

internal static void move_until_cross() {
// Keeps driving while either sensor is above its own midpoint (54 for line, 49 for cross), so it
// stops only when both see dark at once.
while (Microsoft.SmallBasic.Library.Primitive.ConvertToBoolean(Microsoft.SmallBasic.Library.Primitive.op_Or(SmallBasicEV3Extension.Sensor.ReadPercent(port_sens_line)>middle_value_line, SmallBasicEV3Extension.Sensor.ReadPercent(port_sens_cross)>middle_value_cross))) {
SmallBasicEV3Extension.Motor.StartPower(port_motor_left, motor_power);
SmallBasicEV3Extension.Motor.StartPower(port_motor_right, motor_power);
}
SmallBasicEV3Extension.Motor.Stop(port_motors, "true");
}

/// <summary>
/// Squares the robot on a dark line using both reflected-light sensors. Each wheel is driven by the
/// error of its own side's sensor, so a side whose sensor is on black slows to near zero or reverses
/// while the other side still advances.
/// </summary>
internal static void line_aligment() {
finish = 0;
while (Microsoft.SmallBasic.Library.Primitive.ConvertToBoolean((finish==0))) {
// Done when both sensors read at or below 51.5 and differ by at most 4; the speeds below are still
// applied once more before the loop exits and the motors brake.
if (Microsoft.SmallBasic.Library.Primitive.ConvertToBoolean(Microsoft.SmallBasic.Library.Primitive.op_And(Microsoft.SmallBasic.Library.Primitive.op_And(SmallBasicEV3Extension.Sensor.ReadPercent(port_sens_cross)<=middle_value, SmallBasicEV3Extension.Sensor.ReadPercent(port_sens_line)<=middle_value), Microsoft.SmallBasic.Library.Math.Abs(SmallBasicEV3Extension.Sensor.ReadPercent(port_sens_cross)-SmallBasicEV3Extension.Sensor.ReadPercent(port_sens_line))<=difference))) {
finish = 1;
}
// With the cross sensor at 88 and the line sensor at 15, the errors are 36.5 and -36.5 and the
// powers are 21.9 and -21.9; every ReadPercent is a separate sample.
error_left = SmallBasicEV3Extension.Sensor.ReadPercent(port_sens_cross)-middle_value;
error_right = SmallBasicEV3Extension.Sensor.ReadPercent(port_sens_line)-middle_value;
motor_left_speed = error_left*k_aligment;
motor_right_speed = error_right*k_aligment;
SmallBasicEV3Extension.Motor.StartPower(port_motor_left, motor_left_speed);
SmallBasicEV3Extension.Motor.StartPower(port_motor_right, motor_right_speed);
}
SmallBasicEV3Extension.Motor.Stop(port_motors, "true");
}

internal static void move_to_cross_center() {
// Same formula as dist_to_degrees applied to dist_to_sensors: (180*10/27.5)*3.14 ≈ 205.5 wheel
// degrees.
angle = 180*dist_to_sensors/wheel_radius*3.14;
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, motor_power, angle, "true");
}

internal static void turn_45_right() {
// 45*82.5/27.5 = 135 wheel degrees, with the left motor forward and the right motor backward.
angle = 45*rotate_radius/wheel_radius;
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, -motor_power, angle, "true");
}

internal static void turn_45_left() {
angle = 45*rotate_radius/wheel_radius;
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, motor_power, angle, "true");
}

internal static void turn_90_right() {
// 90*82.5/27.5 = 270 wheel degrees.
angle = 90*rotate_radius/wheel_radius;
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, -motor_power, angle, "true");
}

internal static void turn_90_left() {
angle = 90*rotate_radius/wheel_radius;
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, motor_power, angle, "true");
}

internal static void turn_135_right() {
// 135*82.5/27.5 = 405 wheel degrees.
angle = 135*rotate_radius/wheel_radius;
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, -motor_power, angle, "true");
}

internal static void turn_135_left() {
angle = 135*rotate_radius/wheel_radius;
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, motor_power, angle, "true");
}

internal static void turn_180() {
// 180*82.5/27.5 = 540 wheel degrees, using the same motor directions as the right turns.
angle = 180*rotate_radius/wheel_radius;
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, -motor_power, angle, "true");
}

internal static void dist_to_degrees() {
// Evaluated left to right as (180*f_dist/27.5)*3.14; for example, f_dist 23.25 gives about 477.9.
degrees = 180*f_dist/wheel_radius*3.14;
}

internal static void grab_ball_90() {
angle = 180*dist_to_first_layer/wheel_radius*3.14;
turn_90_right();
 // angle now holds the value assigned by turn_90_right above, 270, so this drive and the matching
 // reverse each cover 270 wheel degrees.
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, motor_power, angle, "true");
 // Spins 5 degrees one way and then 5 back, so the heading is unchanged.
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, -motor_power, 5, "true");
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, motor_power, 5, "true");
// Runs the claw motor at power 100 for 900 degrees and waits for it to finish before backing out.
SmallBasicEV3Extension.Motor.Move(port_claw, claw_speed, claw_degrees, "true");
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, -motor_power, angle, "true");
// Two right turns of 90 give a net heading change of 180.
turn_90_right();
}

internal static void grab_ball_45() {
angle = 180*dist_to_first_layer/wheel_radius*3.14;
turn_45_right();
 // angle holds 135 from turn_45_right; the 45 right turn and the closing 135 right turn together
 // give 180.
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, motor_power, angle, "true");
SmallBasicEV3Extension.Motor.Move(port_claw, claw_speed, claw_degrees, "true");
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, -motor_power, angle, "true");
turn_135_right();
}

internal static void release_ball() {
angle = 180*dist_to_first_layer/wheel_radius*3.14;
turn_90_left();
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, motor_power, angle, "true");
// Runs the claw in the opposite direction to the grab routines; the two left turns of 90 give a
// net change of 180.
SmallBasicEV3Extension.Motor.Move(port_claw, -claw_speed, claw_degrees, "true");
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, -motor_power, angle, "true");
turn_90_left();
}

internal static void checking_balls() {
}

internal static void setup() {
 // Mode 0 is set on every sensor; main later switches the cross sensor to mode 2 and back.
 SmallBasicEV3Extension.Sensor.SetMode(port_sens_cross,0);
 SmallBasicEV3Extension.Sensor.SetMode(port_sens_line,0);
 SmallBasicEV3Extension.Sensor.SetMode(port_ultrasonic_sens,0);
}

internal static void main() {
// Plays a short tone sequence, with each Wait holding the program until that note ends.
SmallBasicEV3Extension.Speaker.Note(5, "C4", 50);
SmallBasicEV3Extension.Speaker.Wait();
SmallBasicEV3Extension.Speaker.Note(5, "E4", 50);
SmallBasicEV3Extension.Speaker.Wait();
SmallBasicEV3Extension.Speaker.Note(5, "G4", 50);
SmallBasicEV3Extension.Speaker.Wait();
SmallBasicEV3Extension.Speaker.Note(5, "B4", 50);
SmallBasicEV3Extension.Speaker.Wait();
SmallBasicEV3Extension.Speaker.Note(5, "C5", 150);
SmallBasicEV3Extension.Speaker.Wait();
SmallBasicEV3Extension.Speaker.Note(5, "C5", 70);
SmallBasicEV3Extension.Speaker.Wait();
SmallBasicEV3Extension.Speaker.Note(5, "C5", 70);
SmallBasicEV3Extension.Speaker.Wait();
SmallBasicEV3Extension.Speaker.Note(5, "C5", 200);
SmallBasicEV3Extension.Speaker.Wait();
line_aligment();
// dists[1] = 23.25 becomes about 477.9 wheel degrees forward.
f_dist =  Microsoft.SmallBasic.Library.Primitive.GetArrayValue(dists, 1);
dist_to_degrees();
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, motor_power, degrees, "true");
turn_90_left();
// dists[3] = 85 becomes about 1747.0 wheel degrees.
f_dist =  Microsoft.SmallBasic.Library.Primitive.GetArrayValue(dists, 3);
dist_to_degrees();
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, motor_power, degrees, "true");
line_aligment();
move_to_cross_center();
turn_90_right();
red_line = "true";
 SmallBasicEV3Extension.Sensor.SetMode(port_sens_cross,2);
move_line_until_cross();
 SmallBasicEV3Extension.Sensor.SetMode(port_sens_cross,0);
// dists[4] = 15 becomes about 308.3; the second reverse below reuses the same degrees value
// without recomputing it.
f_dist =  Microsoft.SmallBasic.Library.Primitive.GetArrayValue(dists, 4);
dist_to_degrees();
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, -motor_power, degrees, "true");
turn_90_left();
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, -motor_power, degrees, "true");
line_aligment();
 SmallBasicEV3Extension.Speaker.Note(60, "A4", 200);
// dists[2] = 60 becomes about 1233.2 wheel degrees forward.
f_dist =  Microsoft.SmallBasic.Library.Primitive.GetArrayValue(dists, 2);
dist_to_degrees();
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, motor_power, motor_power, degrees, "true");
SmallBasicEV3Extension.Speaker.Note(60, "B3", 300);
// 6.5 becomes about 133.6 wheel degrees in reverse.
f_dist = dist_to_ultrasonic;
dist_to_degrees();
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, -motor_power, degrees, "true");
move_until_balls();
// stop is still 0 only if the ultrasonic reading ended move_until_balls first.
if (Microsoft.SmallBasic.Library.Primitive.ConvertToBoolean((stop==0))) {
f_dist = dist_between_balls;
dist_to_degrees();
 // The distance is doubled: 2 × about 102.8 gives about 205.5 wheel degrees in reverse.
 SmallBasicEV3Extension.Motor.MoveSync(port_motors, -motor_power, -motor_power, degrees*2, "true");
grab_ball_45();
}
else {
grab_ball_90();
}
}

}
