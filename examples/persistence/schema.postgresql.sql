-- Tables of the persistence example for PostgreSQL.
CREATE TABLE IF NOT EXISTS customer (id SERIAL PRIMARY KEY, name VARCHAR(100) NOT NULL, version INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS orders (id INTEGER NOT NULL PRIMARY KEY, customer_id INTEGER NOT NULL, article VARCHAR(100), amount NUMERIC(10,2) NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS customer_favorite (customer_id INTEGER NOT NULL, order_id INTEGER NOT NULL, PRIMARY KEY (customer_id, order_id));
