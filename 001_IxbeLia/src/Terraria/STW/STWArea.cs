using System;
using System.Collections.Generic;
using Terraria;
using Terraria.STW;

namespace Terraria.STW
{
    //custom point class to store two integers
    public class Location
    {
        public int x = 0;
        public int y = 0;

        public Location(int newX = 0, int newY = 0)
        {
            this.x = newX;
            this.y = newY;
        }

        //do the given location points lie within the given area defined by two location points
        public bool isInArea(Area a)
        {
            // Bounds are inclusive on all four sides, so a point lying exactly on the min or max
            // edge counts as inside.
            if (x < a.min.x || x > a.max.x || y < a.min.y || y > a.max.y)
                return false;

            //returns true, if x is between the min and max and y is between the yMin and yMax
            return true;
        }
    }

    //defines min and max locations and does math to figure out if a given location falls within the area
    public class Area
    {
        public Location min;
        public Location max;

        public List<Int32> spawnList;
        public List<Int32> npcList;
        public bool forceSpawn = false;
        public bool respawning = false;

        public String areaName = "";

        public STWZoneID zoneID;
        public UInt16 tileType;
        public Boolean up = false;
        public Boolean down = false;
        public Boolean left = false;
        public Boolean right = false;
        public bool forceTP = false;
        public int spawnTime = 300;
        public int timeTillNextSpawn = 0;
        public int spawnCount = 0;
        public int spawnMax = 5;

        public TriggerConditions criteria = null;

        //volatile area stuff
        private bool isVolatile = false;
        /// <summary>
        /// -1 marks an area that was never made volatile; countdown and getTimeLeft then keep
        /// returning -1.
        /// </summary>
        private int timeLeft = -1;

        //this is here for when people want to fill in the mouth of the skeleton cave or something
        public bool destoryTiles = true;

        public bool spawnEnemiesOnScreen = false;
        public bool spawnOnSolidTile = true;

        //give this bad boy min n max X's n Y's yesh
        public Area(int minX = 0, int minY = 0, int maxX = 0, int maxY = 0, String name = "")
        {
            // With default arguments the area is zero-sized at 0,0 yet still contains the single
            // point (0,0).
            min = new Location(0, 0);
            max = new Location(0, 0);

            min.x = minX;
            min.y = minY;
            max.x = maxX;
            max.y = maxY;

            areaName = name;
        }

        /// <summary>
        /// Same inclusive test as Location.isInArea; both overloads and that method must agree on
        /// the edges.
        /// </summary>
        public bool containsLocation(Location l)
        {
            if (min.x > l.x)
                return false;
            if (max.x < l.x)
                return false;
            if (min.y > l.y)
                return false;
            if (max.y < l.y)
                return false;

            return true;
        }

        public bool containsLocation(int x, int y)
        {
            if (min.x > x)
                return false;
            if (max.x < x)
                return false;
            if (min.y > y)
                return false;
            if (max.y < y)
                return false;

            return true;
        }

        public void setDirections(bool u, bool d, bool l, bool r)
        {
            this.up = u;
            this.down = d;
            this.left = l;
            this.right = r;
        }

        public void makeVolatile(int time)
        {
            isVolatile = true;
            this.timeLeft = time;
        }

        /// <summary>
        /// Decrements once per call and stops at 0, so an area made volatile with 300 reads 0 after
        /// 300 calls and stays there.
        /// </summary>
        public int countdown()
        {
            if (isVolatile)
            {
                if (timeLeft > 0)
                    timeLeft--;
            }
            return timeLeft;
        }

        public int getTimeLeft()
        {
            return this.timeLeft;
        }

        //width calculator
        public int width()
        {
            // Plain difference with no +1: min.x 10 and max.x 20 give 10, while containsLocation
            // accepts the 11 columns 10 through 20.
            return max.x - min.x;
        }

        //height calculator
        public int height()
        {
            return max.y - min.y;
        }

        //will make this rectangle out of the data in the given area object this method gets called on
        public Microsoft.Xna.Framework.Rectangle toRectangle()
        {
            // XNA rectangles exclude their right and bottom edges, so this covers min up to one
            // short of max.
            return new Microsoft.Xna.Framework.Rectangle(min.x, min.y, width(), height());
        }
    }
}
