/*
 * Draws an oven program as step lines on a WinForms chart and lets the user reshape it by
 * dragging. Each zone becomes two points per series, at its start and end time, both at the zone's
 * temperature. Each series exists twice, once in CSeries in Celsius and once in FSeries in
 * Fahrenheit, and only the set of the shown unit is enabled. assignProgram rebuilds these series
 * from a program and puts them on the chart. A left-button drag over a line grabs a zone;
 * isTimeHeld decides once per drag whether it moves a vertical edge or a level, and timeChange or
 * tempChange then move the points, write seconds or tenths of a degree back into program_ and
 * raise the change events.
 */
using OvenCommander.Prg;
using OvenCommander.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace OvenCommander
{
    /// <summary>
    /// Raised after a drag changes a level: tempIndex_ is 0 for the front or only temperature and 1
    /// for the rear one, and temp_ is the clamped value in tenths as stored in the zone.
    /// </summary>
    public class ZoneTempChangedEventArgs : EventArgs
    {
        public int tempIndex_;
        public int zoneIndex_;
        public int temp_;

        public ZoneTempChangedEventArgs( int aZoneIndex, int aTempIndex, int aTemp )
        {
            tempIndex_ = aTempIndex;
            zoneIndex_ = aZoneIndex;
            temp_ = aTemp;
        }
    }
    /// <summary>
    /// time_ is the zone duration in seconds after clamping to the configured time limits.
    /// </summary>
    public class ZoneTimeChangedEventArgs : EventArgs
    {
        public int zoneIndex_;
        public uint time_;

        public ZoneTimeChangedEventArgs( int aZoneIndex, uint aTime )
        {
            zoneIndex_ = aZoneIndex;
            time_ = aTime;
        }
    }


    internal class ProgramChart
    {
        public event EventHandler onProgramChanged;
        public event EventHandler<ZoneTempChangedEventArgs> onProgramTempChanged;
        public event EventHandler<ZoneTimeChangedEventArgs> onProgramTimeChanged;

        Chart chart_;
        /// <summary>
        /// Time-typed X values let points be added with DateTime X values and let timeChange read
        /// them back with DateTime.FromOADate.
        /// </summary>
        private static System.Windows.Forms.DataVisualization.Charting.ChartValueType XType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.Time;

        //2 programs max
        List<Series> currentSeriesList_;
        /// <summary>
        /// Series grabbed by the current drag: set on the first left-button hit, cleared when no
        /// button is held or on click; tempChange edits it.
        /// </summary>
        Series currentSeries_;
        Temperature.Unit temperatureUnit_;

        public List<Series> CSeries = new List<Series>();
        private List<Series> FSeries = new List<Series>();

                //for streching graph logic
        private Series programSeriesForScale = new Series();

        Prg.Program program_;
        private bool enabled_ = true;
        /// <summary>
        /// Result of isTimeHeld for the current drag, choosing timeChange over tempChange.
        /// </summary>
        private bool isTimeHeld_;
        /// <summary>
        /// End point (2i+1) of the zone grabbed by the drag in progress, -1 when there is none. It
        /// is set once per drag in isTimeHeld and cleared on button release or click.
        /// </summary>
        private int lastIndex_ = -1;
 
        /// <summary>
        /// Rebuilt by setTemperatureUnit with the shown unit; used to turn dragged values back
        /// before they are stored.
        /// </summary>
        private OvenCommander.Tools.TempUnit tempUnit_ = new Tools.TempUnit( Tools.Temperature.Unit.Celsius, Tools.Temperature.Unit.Celsius );
        /// <summary>
        /// The chart needs at least one chart area, since init recalculates the scale of
        /// ChartAreas[0] straight away.
        /// </summary>
        public ProgramChart( ref Chart aChart)
        {
            chart_ = aChart;
            init( );
        }

        private void init( )
        {
            makeSeriesForScale();
            updateCurrentSeries();

            chart_.MouseMove += new MouseEventHandler( Chart__MouseMove );
            chart_.MouseClick+= new MouseEventHandler( Chart__MouseClick );
        }


        /// <summary>
        /// Makes the same choice as currentSeriesList_, but reads temperatureUnit_ again on each
        /// call.
        /// </summary>
        private List<Series> getSeries( )
        {
            if( temperatureUnit_ == Temperature.Unit.Celsius )
                return CSeries;
            return FSeries;
        }

        /// <summary>
        /// True only when the shown unit's first series is enabled and has points, so a hidden or
        /// empty program reads as disabled.
        /// </summary>
        public bool isProgramEnabled( )
        {
            List<Series> series = getSeries( );
            if( series.Count > 0 && series[0].Enabled && series[0].Points.Count > 0 )
                return true;
            return false;
        }
        public void addSeriesToChart( )
        {
            foreach( var s in CSeries )
            {
                chart_.Series.Add( s );
            }
            foreach( var s in FSeries )
            {
                chart_.Series.Add( s );
            }
        }
        /// <summary>
        /// Only clears the lists; the old series must already be off the chart, which is why
        /// assignProgram calls removeProgramSeries first. Series i is named "program i" in Celsius
        /// and "Fprogram i" in Fahrenheit, and Tag is set to this so isProgramSeries can tell hits
        /// on these lines from other series.
        /// </summary>
        private void makeSeries( int aSeriesCount)
        {
            clearSerires( );

            string[] namesOfSeries =
            {
                "Program",
            };

            for( int i = 0; i < aSeriesCount; i++ )
            {
                Series program = new Series( "program " + i.ToString() );
                if( i < namesOfSeries.Count() )
                {
                    program.LegendText = namesOfSeries[i];
                }
                else
                {
                    program.LegendText = "program " + i.ToString();
                }
                program.Tag = this;
                program.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
                program.XValueType = XType;
                program.Enabled = true;
                program.IsXValueIndexed = false;
                program.YValuesPerPoint = 1;
                program.BorderWidth = 3;
                CSeries.Add( program );
            }
            for( int i = 0; i < aSeriesCount; i++ )
            {
                Series program = new Series( "Fprogram " + i.ToString() );
                if( i < namesOfSeries.Count() )
                {
                    program.LegendText = namesOfSeries[i];
                }
                else
                {
                    program.LegendText = "program " + i.ToString();
                }
                program.Tag = this;
                program.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
                program.XValueType = XType;
                program.Enabled = true;
                program.IsXValueIndexed = false;
                program.YValuesPerPoint = 1;
                program.BorderWidth = 3;
                FSeries.Add( program );

            }
            updateColor( );
        }

        /// <summary>
        /// Color i goes to series i of both units, so switching units keeps a line's color: series
        /// 0 is dark blue and series 1 dark red.
        /// </summary>
        private void updateColor( )
        {
            Color[] colors = new Color[8];
            colors[0] = Color.DarkBlue;
            colors[1] = Color.DarkRed;
            colors[2] = Color.DarkGreen;
            colors[3] = Color.DarkOrange;

            int i;
            int seriesCount = Math.Min( CSeries.Count, colors.Count( ) );

            for( i = 0; i < seriesCount; i++ )
            {
                Color color = colors[i];
                CSeries[i].Color = color;
                FSeries[i].Color = color;
            }
        }
        /// <summary>
        /// Ends by calling updateTemperatureUnit, which at construction runs with empty lists and
        /// only recalculates the axes.
        /// </summary>
        private void makeSeriesForScale( )
        {
            programSeriesForScale.ChartType = SeriesChartType.Point;
            programSeriesForScale.XValueType = XType;
            programSeriesForScale.Enabled = true;
            programSeriesForScale.IsXValueIndexed = false;
            programSeriesForScale.YValuesPerPoint = 1;
            programSeriesForScale.IsVisibleInLegend = false;
            updateTemperatureUnit( );
        }

        public Prg.Program getProgram( )
        {
            return program_;
        }
        /// <summary>
        /// Order matters: old series come off the chart before makeSeries drops them from the
        /// lists, update fills the new ones, and updateTemperatureUnit runs last because makeSeries
        /// enables every series while only the shown unit's set may stay visible. For a
        /// ProgramErased no new series are made: the previous ones are emptied and put back.
        /// </summary>
        public void assignProgram( Prg.Program aProgram )
        {
            program_ = aProgram;
            removeProgramSeries( );

            if( aProgram is Prg.ProgramTwoTemp )
            {
                makeSeries( 2 );
                update( aProgram as ProgramTwoTemp );
            }
            if( aProgram is Prg.ProgramTwoTempWithoutFastCool )
            {
                makeSeries( 2 );
                update( aProgram as ProgramTwoTempWithoutFastCool );
            }
            else if( aProgram is Prg.ProgramOneTemp )
            {
                makeSeries( 1 );
                update( aProgram as ProgramOneTemp );
            }
            else if( aProgram is Prg.ProgramErased )
            {
                clearProgram( );
            }
            addProgramSeries( );

            updateTemperatureUnit( );
        }

        /// <summary>
        /// Called whenever temperatureUnit_ changes; tempChange relies on this list to tell the
        /// rear series and to find the matching series of the other unit.
        /// </summary>
        private void updateCurrentSeries( )
        {
            currentSeriesList_ = temperatureUnit_ == Temperature.Unit.Celsius ? CSeries : FSeries;
        }

        /// <summary>
        /// Nothing happens when the unit is unchanged. Points are not recomputed, since both units
        /// are always kept filled; only visibility, tempUnit_ and currentSeriesList_ change.
        /// </summary>
        public void setTemperatureUnit( Temperature.Unit aUnit )
        {
            if( aUnit != temperatureUnit_ )
            {
                temperatureUnit_ = aUnit;
                tempUnit_ = new Tools.TempUnit( Tools.Temperature.Unit.Celsius, temperatureUnit_ );
                updateTemperatureUnit( );
                updateCurrentSeries( );
            }
        }
        public Temperature.Unit getTemperatureUnit( )
        {
            return temperatureUnit_;
        }
        private void updateTemperatureUnit( )
        {
            updateView( );
        }

        /// <summary>
        /// A series is visible only when the program is enabled and its unit is the shown one, so
        /// disableProgram hides both sets. Updates are suspended while the flags change, and the
        /// axes are rescaled to the visible points before resuming.
        /// </summary>
        private void updateView( )
        {
            bool isCEnabled = enabled_ && temperatureUnit_ == Temperature.Unit.Celsius;
            bool isFEnabled = enabled_ && temperatureUnit_ == Temperature.Unit.Fahrenheit;

            chart_.Series.SuspendUpdates( );

            foreach( var s in CSeries )
            {
                s.Enabled = isCEnabled;
            }
            foreach( var s in FSeries )
            {
                s.Enabled = isFEnabled;
            }
            chart_.ChartAreas[0].RecalculateAxesScale( );
            chart_.Series.ResumeUpdates( );
        }

        private void clearSerires( )
        {
            CSeries.Clear();
            FSeries.Clear();
        }

        /// <summary>
        /// Takes the series off the chart but leaves them in the lists, so they can be re-added or
        /// dropped.
        /// </summary>
        private void removeProgramSeries( )
        {

            foreach( var s in CSeries )
            {
                chart_.Series.Remove( s );
            }
            foreach( var s in FSeries )
            {
                chart_.Series.Remove( s );
            }
        }
        private void addProgramSeries( )
        {
            foreach( var s in CSeries )
            {
                chart_.Series.Add( s );
            }
            foreach( var s in FSeries )
            {
                chart_.Series.Add( s );
            }
        }

        public void enableProgram( )
        {
            if( enabled_ == true )
                return;
            enabled_ = true;

            updateView( );            
        }

        /// <summary>
        /// Keeps points and series; only hides them through updateView.
        /// </summary>
        public void disableProgram( )
        {
            if( enabled_ == false )
                return;
            enabled_ = false;


            updateView( );
        }

        /// <summary>
        /// Empties the points of every series but keeps the series on the chart, then rescales the
        /// axes.
        /// </summary>
        public void clearProgram( )
        {
            foreach( var s in CSeries )
            {
                s.Points.Clear( );
            }
            foreach( var s in FSeries )
            {
                s.Points.Clear( );
            }            
            chart_.ChartAreas[0].RecalculateAxesScale( );
        }

        /// <summary>
        /// Adds the zone's start point at aTime, advances aTime by the zone length in seconds and
        /// adds the end point, in both units. So zone i owns points 2i and 2i+1, and the end of one
        /// zone shares its X with the start of the next, which draws the vertical edge. Example:
        /// 200.0 for 60 s then 250.0 for 30 s gives (0 s, 200), (60 s, 200), (60 s, 250), (90 s,
        /// 250) in Celsius.
        /// </summary>
        private void addZoneToCHart( int aSeriesIndex, ref DateTime aTime, double aTemp, double aZoneTime)
        {
            CSeries[aSeriesIndex].Points.AddXY( aTime, aTemp );

            double converted = Temperature.convertToFahrenheit( aTemp );
            FSeries[aSeriesIndex].Points.AddXY( aTime, converted );

            aTime = aTime.AddSeconds( aZoneTime ); 

            CSeries[aSeriesIndex].Points.AddXY( aTime, aTemp );
            FSeries[aSeriesIndex].Points.AddXY( aTime, converted );

        }

        public void update( ProgramTwoTemp aProgram )
        {
            if( aProgram == null )
                return;

            clearProgram( );
            // X values count from tick zero, so a point's X is its offset from the program start.
            DateTime starts = new DateTime(0);

            foreach( ProgramZones_T1.Zone z in aProgram.zones_)
            {
                // Zone values are tenths of a degree: front_ 2455 draws at 245.5.
                double temp1 = z.front_ / 10.0;
                double temp2 = z.rear_ / 10.0;

                // Copy of the zone start for the rear series, so only the front call advances
                // starts; both lines end at the same time because they add the same z.time_.
                DateTime zoneStarts = starts;
                addZoneToCHart(0, ref starts, temp1, z.time_ );
                addZoneToCHart( 1, ref zoneStarts, temp2, z.time_ );
            }
        }

        public void update( ProgramTwoTempWithoutFastCool aProgram )
        {
            if( aProgram == null )
                return;

            clearProgram( );
            DateTime starts = new DateTime(0);

            foreach( ProgramZones_T2.Zone z in aProgram.zones_)
            {
                double temp1 = z.front_ / 10.0;
                double temp2 = z.rear_ / 10.0;

                DateTime zoneStarts = starts;
                addZoneToCHart( 0, ref starts, temp1, z.time_ );
                addZoneToCHart( 1, ref zoneStarts, temp2, z.time_ );
            }
        }

        public void update( ProgramOneTemp aProgram )
        {
            if( aProgram == null )
                return;

            clearProgram( );
            DateTime starts = new DateTime(0);

            foreach( ProgramOneTemp.Zone z in aProgram.zones_)
            {
                double temp1 = z.temp_ / 10.0;

                // A one-temperature program has only series 0.
                addZoneToCHart( 0, ref starts, temp1, z.time_ );
            }
        }
        
        private bool isProgramSerires( int aX, int aY )
        {
            HitTestResult result = chart_.HitTest( aX, aY, ChartElementType.DataPoint );
            return isProgramSeries( result );
        }
        /// <summary>
        /// Program series are recognised by their Tag, set to this in makeSeries; other series on
        /// the same chart are ignored.
        /// </summary>
        private bool isProgramSeries( HitTestResult aResult )
        {
            return aResult.Series != null && aResult.Series.Tag == this;
        }

        /// <summary>
        /// Receives the new duration of zone aZoneIndex in seconds from timeChange.
        /// </summary>
        private void setZoneTime( int aZoneIndex, int aTime )
        {
            // Clamped to the configured time limits first; the stored value and the event both
            // carry the clamped time.
            aTime = (int)AppCfg.instance().timeLimits().limit( aTime );
            if( program_ is Prg.ProgramTwoTemp )
            {
                (program_ as Prg.ProgramTwoTemp).zones_[aZoneIndex].time_ = aTime;
            }
            else if( program_ is Prg.ProgramTwoTempWithoutFastCool )
            {
                (program_ as Prg.ProgramTwoTempWithoutFastCool).zones_[aZoneIndex].time_ = aTime;
            }
            else if( program_ is Prg.ProgramOneTemp )
            {
                (program_ as Prg.ProgramOneTemp).zones_[aZoneIndex].time_ = aTime;
            }

            if( onProgramTimeChanged != null )
                onProgramTimeChanged( this, new ZoneTimeChangedEventArgs( aZoneIndex, (uint)aTime ) );

            if( onProgramChanged != null )
                onProgramChanged( this, new EventArgs() );
        }

        private void setZoneTemp( int aZoneIndex, double aTemp )
        {
            AppCfg cfg = AppCfg.instance( );
            // Converted with tempUnit_, then scaled to tenths with truncation: 245.67 becomes
            // 2456. The result is then clamped to the configured limits, which are whole degrees.
            int temp = (int)( tempUnit_.toBaseConvert(aTemp) * 10 );
            temp = Math.Min( Math.Max( temp, (int)cfg.tempLimits().min() * 10 ), (int)cfg.tempLimits().max() * 10 );

            if( program_ is Prg.ProgramTwoTemp)
            {
                (program_ as Prg.ProgramTwoTemp).zones_[aZoneIndex].front_ = temp;
            }
            else if( program_ is Prg.ProgramTwoTempWithoutFastCool )
            {
                (program_ as Prg.ProgramTwoTempWithoutFastCool).zones_[aZoneIndex].front_ = temp;
            }
            else if( program_ is Prg.ProgramOneTemp )
            {
                (program_ as Prg.ProgramOneTemp).zones_[aZoneIndex].temp_ = temp;
            }

            int tempIdx = 0;

            if( onProgramTempChanged != null )
                onProgramTempChanged( this, new ZoneTempChangedEventArgs( aZoneIndex, tempIdx, temp ) );

            if( onProgramChanged != null )
                onProgramChanged( this, new EventArgs( ) );
        }
        /// <summary>
        /// Reached from tempChange only when there are two series, for the second series of the
        /// shown unit ("program 1" or "Fprogram 1"). update fills that series with rear
        /// temperatures.
        /// </summary>
        private void setZoneRearTemp( int aZoneIndex, double aTemp )
        {
            AppCfg cfg = AppCfg.instance( );
            int temp = (int)( tempUnit_.toBaseConvert(aTemp) * 10 );
            temp = Math.Min( Math.Max( temp, (int)cfg.tempLimits().min() * 10 ), (int)cfg.tempLimits().max() * 10 );

            // A ProgramOneTemp has no rear value, so nothing is stored, but the events below are
            // still raised.
            if( program_ is Prg.ProgramTwoTemp )
            {
                (program_ as Prg.ProgramTwoTemp).zones_[aZoneIndex].rear_ = temp;
            }
            else if( program_ is Prg.ProgramTwoTempWithoutFastCool )
            {
                (program_ as Prg.ProgramTwoTempWithoutFastCool).zones_[aZoneIndex].rear_ = temp;
            }

            int tempIndex = 1;

            if( onProgramTempChanged != null )
                onProgramTempChanged( this, new ZoneTempChangedEventArgs( aZoneIndex, tempIndex, temp ) );

            if( onProgramChanged != null )
                onProgramChanged( this, new EventArgs( ) );
        }
        /// <summary>
        /// Moves the vertical edge in front of the grabbed zone. With lastIndex_ = 2i+1, points
        /// 2i−1 (end of zone i−1) and 2i (start of zone i) take the pointer's X, and the duration
        /// of zone i−1 becomes that X minus point 2i−2, its start. Example: grabbing zone 2
        /// (lastIndex_ 5) moves points 3 and 4 and sets zone 1's time from point 2. Any error, such
        /// as an index out of range, skips the move.
        /// </summary>
        private void timeChange( MouseEventArgs e)
        {
            try
            {
                if( e.X < 0 )
                    return;

                int zoneIdx = (lastIndex_ - 2) / 2;
                double dateTime = chart_.ChartAreas[0].AxisX.PixelPositionToValue( e.Location.X );
                // Every series of both units is moved, so they keep sharing X values; Y values are
                // untouched.
                foreach( Series s in CSeries.Concat( FSeries ) )
                {
                    s.Points[lastIndex_ - 2].XValue = dateTime;
                    s.Points[lastIndex_ - 1].XValue = dateTime;
                }
                
                double prev = CSeries[0].Points[lastIndex_ - 3].XValue;
                double next = dateTime;

                DateTime prevTime = DateTime.FromOADate(prev);
                DateTime nextTime = DateTime.FromOADate(next);

                TimeSpan ts = nextTime - prevTime;
                setZoneTime( zoneIdx, (int)ts.TotalSeconds );

                chart_.Invalidate( );
            }
            catch { }
        }

        /// <summary>
        /// Moves the level of the grabbed zone: points lastIndex_−1 and lastIndex_, its start and
        /// end, both take the pointer's Y, and zone (lastIndex_−1)/2 is updated, so lastIndex_ 5
        /// edits zone 2. Errors are swallowed.
        /// </summary>
        private void tempChange( MouseEventArgs e)
        {
            try
            {
                if( e.Y < 0 )
                    return;

                int zoneIdx = (lastIndex_ - 1) / 2;
                double temp = chart_.ChartAreas[0].AxisY.PixelPositionToValue( e.Location.Y );
                currentSeries_.Points[lastIndex_].SetValueY( temp );
                currentSeries_.Points[lastIndex_ - 1].SetValueY( temp );

                // A single series means a one-temperature program; otherwise the second series of
                // the shown unit holds rear temperatures and the first holds front ones.
                if( CSeries.Count == 1 )
                    setZoneTemp( zoneIdx, temp );
                else if( currentSeries_ == currentSeriesList_[1] )
                    setZoneRearTemp( zoneIdx, temp );
                else
                    setZoneTemp( zoneIdx, temp );

                // The same line of the other unit follows, so switching units shows the new level.
                bool isCelsius = currentSeriesList_ == CSeries;
                Series other = ( isCelsius ? FSeries : CSeries )[currentSeriesList_.IndexOf( currentSeries_ )];
                // With Celsius shown the other line gets the Fahrenheit value; with Fahrenheit
                // shown it gets tempUnit_.toBaseConvert of the value, the same conversion
                // setZoneTemp stores.
                double otherTemp = isCelsius ? Temperature.convertToFahrenheit( temp ) : tempUnit_.toBaseConvert( temp );
                other.Points[lastIndex_].SetValueY( otherTemp );
                other.Points[lastIndex_ - 1].SetValueY( otherTemp );

                chart_.Invalidate( );
            }
            catch { }
        }

        /// <summary>
        /// Decides once per drag whether it edits time or temperature, and records the grabbed
        /// zone's end point in lastIndex_ as a side effect. Returns true when the pointer is nearer
        /// horizontally to an end of the grabbed segment than vertically to its level or the
        /// previous zone's level, that is, when it sits on a vertical edge.
        /// </summary>
        private bool isTimeHeld( HitTestResult hitResult, MouseEventArgs e)
        {
            // Only the first call of a drag does anything; while lastIndex_ is set it returns
            // false, and MouseMove does not call it again until the drag ends.
            if( lastIndex_ < 0 )
            {
                if( e.Button != MouseButtons.Left )
                    return false;
                // A hit on a zone's start point (2i) takes that zone's end point (2i+1).
                lastIndex_ = hitResult.PointIndex | 1;

                Axis axisX = chart_.ChartAreas[0].AxisX;
                Axis axisY = chart_.ChartAreas[0].AxisY;
                int x = e.Location.X;
                double p1x = axisX.ValueToPixelPosition( currentSeries_.Points[lastIndex_].XValue );
                double p2x = axisX.ValueToPixelPosition( currentSeries_.Points[lastIndex_ - 1].XValue );

                int y = e.Location.Y;
                double p1y = axisY.ValueToPixelPosition( currentSeries_.Points[lastIndex_].YValues[0] );
                // The first zone has no edge before it, so grabbing it always drags the level.
                if( lastIndex_ == 1 )
                    return false;
                double p3y = axisY.ValueToPixelPosition( currentSeries_.Points[lastIndex_ - 2].YValues[0] );

                // Example: a pointer 3 px from the zone's start X and 20 px from both levels gives
                // dx 3 and dy 20, so the drag moves time.
                double d1y = Math.Abs(y - p3y);
                double d2y = Math.Abs(p1y - y);

                double dx1 = Math.Abs(x - p2x);
                double dx2 = Math.Abs(p1x - x);


                double dy = d1y < d2y ? d1y : d2y;
                double dx = dx1 < dx2 ? dx1 : dx2;

                if( dy > dx )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters: a drag in progress is applied before the hit test, so it goes on even
        /// when the pointer slips off the line, and currentSeries_ is set before isTimeHeld, which
        /// reads its points. The first left-button move over a program point only starts the drag;
        /// later moves edit. Any exception is dropped.
        /// </summary>
        private void Chart__MouseMove( object sender, MouseEventArgs e )
        {
            if( program_ == null )
                return;

            try
            {
                if( e.Button == MouseButtons.None )
                {
                    // Moving with no button held ends any drag.
                    lastIndex_ = -1;
                    currentSeries_ = null;
                }

                if( lastIndex_ != -1 )
                {
                    if( isTimeHeld_ )
                    {
                        timeChange(e);
                    }
                    else
                    {
                        tempChange( e );
                    }
                }

                HitTestResult result = chart_.HitTest(e.X, e.Y, ChartElementType.DataPoint);                                
                if( isProgramSeries( result ) == false )
                {
                    chart_.Cursor = Cursors.Default;
                    return;
                }

                chart_.Cursor = Cursors.Hand;

                if( currentSeries_ == null && e.Button == MouseButtons.Left )
                {
                    currentSeries_ = result.Series;
                }

                if( lastIndex_ == -1 && e.Button == MouseButtons.Left )
                {
                    isTimeHeld_ = isTimeHeld( result, e );
                }
            }
            catch( Exception ){ }
        }

        /// <summary>
        /// A click also ends the drag, clearing the grab state the same way a button release does.
        /// </summary>
        private void Chart__MouseClick( object sender, MouseEventArgs e )
        {
            lastIndex_ = -1;
            currentSeries_ = null;
        }
    }    
}
