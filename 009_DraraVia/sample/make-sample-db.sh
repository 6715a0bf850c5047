#!/usr/bin/env bash
# Makes sample.db, the comparisons of the sample project (ProjectService copies its Comparisons and
# ComparisonModels rows, and picks one of its three comparisons for each sample compare).
# The backend itself compares two small pagila-like databases three times (a "staging" database that
# catches up with "test" step by step) and its app database's rows are copied into sample.db.
# Needs psql, sqlite3 and a built backend; PostgreSQL from PGHOST/PGPORT/PGUSER/PGPASSWORD (default
# localhost:5432 postgres/postgres).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
export PGHOST="${PGHOST:-localhost}" PGPORT="${PGPORT:-5432}" PGUSER="${PGUSER:-postgres}" PGPASSWORD="${PGPASSWORD:-postgres}"
x=pgc_sample_test_$$ y=pgc_sample_staging_$$ port=$((20000 + $$ % 20000))
data="$(mktemp -d)"
cleanup() {
  [ -n "${pid:-}" ] && kill "$pid" 2>/dev/null || true
  psql -qd postgres -c "DROP DATABASE IF EXISTS $x WITH (FORCE)" -c "DROP DATABASE IF EXISTS $y WITH (FORCE)" >/dev/null
  rm -rf "$data"
}
trap cleanup EXIT

psql -qd postgres -c "CREATE DATABASE $x" -c "CREATE DATABASE $y"
psql -qd "$x" -v ON_ERROR_STOP=1 <<'SQL'
CREATE TYPE mpaa_rating AS ENUM ('G', 'PG', 'PG-13', 'R', 'NC-17');
CREATE DOMAIN year AS integer CONSTRAINT year_check CHECK (VALUE >= 1901 AND VALUE <= 2155);
CREATE TABLE language (language_id serial PRIMARY KEY, name character(20) NOT NULL, last_update timestamp NOT NULL DEFAULT now());
CREATE TABLE actor (actor_id serial PRIMARY KEY, first_name text NOT NULL, last_name text NOT NULL, last_update timestamp NOT NULL DEFAULT now());
CREATE INDEX idx_actor_last_name ON actor (last_name);
CREATE TABLE film (film_id serial PRIMARY KEY, title text NOT NULL, description text, release_year year,
  language_id integer NOT NULL REFERENCES language (language_id), rental_rate numeric(4,2) NOT NULL DEFAULT 4.99,
  rating mpaa_rating DEFAULT 'G', last_update timestamp NOT NULL DEFAULT now());
CREATE INDEX idx_title ON film (title);
CREATE TABLE film_actor (actor_id integer NOT NULL REFERENCES actor (actor_id), film_id integer NOT NULL REFERENCES film (film_id),
  last_update timestamp NOT NULL DEFAULT now(), PRIMARY KEY (actor_id, film_id));
CREATE TABLE customer (customer_id serial PRIMARY KEY, first_name text NOT NULL, last_name text NOT NULL, email text,
  active boolean NOT NULL DEFAULT true, create_date date NOT NULL DEFAULT CURRENT_DATE);
CREATE FUNCTION last_updated() RETURNS trigger LANGUAGE plpgsql AS $$ BEGIN NEW.last_update = CURRENT_TIMESTAMP; RETURN NEW; END $$;
CREATE TRIGGER last_updated BEFORE UPDATE ON actor FOR EACH ROW EXECUTE FUNCTION last_updated();
CREATE TRIGGER last_updated BEFORE UPDATE ON film FOR EACH ROW EXECUTE FUNCTION last_updated();
CREATE VIEW actor_info AS SELECT a.actor_id, a.first_name, a.last_name, count(fa.film_id) AS films
  FROM actor a LEFT JOIN film_actor fa ON fa.actor_id = a.actor_id GROUP BY a.actor_id, a.first_name, a.last_name;
CREATE VIEW customer_list AS SELECT customer_id AS id, first_name || ' ' || last_name AS name, email FROM customer WHERE active;
SQL
psql -qd "$y" -v ON_ERROR_STOP=1 <<'SQL'
CREATE TYPE mpaa_rating AS ENUM ('G', 'PG', 'PG-13', 'R');
CREATE TABLE language (language_id serial PRIMARY KEY, name character(20) NOT NULL, last_update timestamp NOT NULL DEFAULT now());
CREATE TABLE actor (actor_id serial PRIMARY KEY, first_name varchar(45) NOT NULL, last_name varchar(45) NOT NULL, last_update timestamp NOT NULL DEFAULT now());
CREATE TABLE film (film_id serial PRIMARY KEY, title varchar(255) NOT NULL, description text, release_year integer,
  language_id integer NOT NULL REFERENCES language (language_id), rental_rate numeric(4,2) NOT NULL DEFAULT 2.99,
  last_update timestamp NOT NULL DEFAULT now());
CREATE TABLE film_actor (actor_id integer NOT NULL, film_id integer NOT NULL, last_update timestamp NOT NULL DEFAULT now(), PRIMARY KEY (actor_id, film_id));
CREATE TABLE staff (staff_id serial PRIMARY KEY, first_name text NOT NULL, last_name text NOT NULL);
CREATE VIEW actor_info AS SELECT a.actor_id, a.first_name, a.last_name FROM actor a;
SQL

dll="$here/../bin/Debug/net10.0/DraraVia.dll"
[ -f "$dll" ] || dll="$(ls "$here"/../bin/*/net*/DraraVia.dll | head -1)"
PGCOMPARE_DATA_FOLDER="$data" PGCOMPARE_TEST_LICENCE=active dotnet "$dll" --http "127.0.0.1:$port" >/dev/null 2>&1 &
pid=$!
api() { curl -sf -X "$1" -H 'Content-Type: application/json' "http://127.0.0.1:$port$2" ${3:+-d "$3"}; }
for _ in $(seq 100); do api GET /api/connections >/dev/null 2>&1 && break; sleep 0.2; done

connection() { api POST /api/connections "{\"name\":\"$1\",\"host\":\"$PGHOST\",\"port\":\"$PGPORT\",\"username\":\"$PGUSER\",\"password\":\"$PGPASSWORD\",\"database\":\"$2\"}" | python3 -c 'import json,sys; print(json.load(sys.stdin)["id"])'; }
xc=$(connection "test environment" "$x"); yc=$(connection "staging environment" "$y")
project=$(api POST /api/projects "{\"name\":\"sample\",\"xConnectionId\":$xc,\"yConnectionId\":$yc,\"xDatabaseToCompare\":\"$x\",\"yDatabaseToCompare\":\"$y\",\"compareSettings\":false,\"compareCasts\":false}" | python3 -c 'import json,sys; print(json.load(sys.stdin)["projectId"])')
compare() {
  local href
  href=$(api GET "/api/projects/$project/compare" | python3 -c 'import json,sys; print(json.load(sys.stdin)["message"])')
  for _ in $(seq 600); do
    api GET "$href" | python3 -c 'import json,sys; t=json.load(sys.stdin); sys.exit(0 if not t["isRunning"] else 1)' && break
    sleep 0.2
  done
}
compare
psql -qd "$y" -v ON_ERROR_STOP=1 -c "ALTER TYPE mpaa_rating ADD VALUE 'NC-17'" \
  -c "CREATE DOMAIN year AS integer CONSTRAINT year_check CHECK (VALUE >= 1901 AND VALUE <= 2155)" \
  -c "ALTER TABLE film ADD COLUMN rating mpaa_rating DEFAULT 'G'" -c "DROP TABLE staff"
compare
psql -qd "$y" -v ON_ERROR_STOP=1 -c "ALTER TABLE film_actor ADD FOREIGN KEY (actor_id) REFERENCES actor (actor_id)" \
  -c "ALTER TABLE film_actor ADD FOREIGN KEY (film_id) REFERENCES film (film_id)" -c "CREATE INDEX idx_title ON film (title)"
compare

out="$here/sample.db"
rm -f "$out"
sqlite3 "$out" <<SQL
ATTACH '$data/postgrescompare_7.db' AS app;
CREATE TABLE Comparisons AS SELECT Id, CreatedAt, Status, Duration, InProgress, IsSingleSchemaComparison FROM app.Comparisons WHERE ProjectId = $project AND Status <> 'Failed' ORDER BY Id;
CREATE TABLE ComparisonModels AS SELECT m.Id, m.ComparisonResultId, m.Name, m.XSchema, m.YSchema, m.DifferenceObjectType, m.X, m.Y, m.Status, m.SerializedComparison
  FROM app.ComparisonModels m JOIN Comparisons c ON c.Id = m.ComparisonResultId ORDER BY m.Id;
DETACH app;
VACUUM;
SQL
sqlite3 "$out" "SELECT Id, Status, (SELECT count(*) FROM ComparisonModels m WHERE m.ComparisonResultId = c.Id) FROM Comparisons c"
